/*
 * Converts an Excel workbook carried in a BizTalk message body into an XML message inside a
 * pipeline. The sheet, filter, namespace, root element and header-row settings live in fields.
 * Load fills them from the property bag and Save writes them back under the same names, and
 * Execute reads them. Execute copies the body to a temporary .xls file, queries the named sheet
 * through the Jet OLE DB provider into a DataTable, deletes the file, and moves the table's XML
 * under a prefixed root element before swapping it in as the new body. The other members give the
 * designer a name, description, version and a cached icon.
 */
#region 使用命名空间声明. 
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Resources;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml;

using Microsoft.BizTalk.Message.Interop;
using Microsoft.BizTalk.Component;
using Microsoft.BizTalk.Component.Interop;
#endregion

namespace ExcelPipelineComponent
{

	/*****************************************************
	 * 可以通过GUIDGEN.EXE更改类的GUID
	 *****************************************************/
	[ Guid( "ae25cdad-be5a-49f8-9da0-da3d4a4a3e95" )]
	[ ComponentCategory( CategoryTypes.CATID_Any )]
	[ ComponentCategory( CategoryTypes.CATID_PipelineComponent )]
	public class ExcelComponent : IBaseComponent , 
        	Microsoft.BizTalk.Component.Interop.IComponent,                    
        	Microsoft.BizTalk.Component.Interop.IPersistPropertyBag,                                    
                Microsoft.BizTalk.Component.Interop.IComponentUI
	{
        #region 属性
        #region Excel文件的Sheet名
        private string sheetName = "初始工作表名";
        [Description(@"要读取Excel工作薄中的那个工作表名，就是工作表标签上的名称
例如: 
Excel工作薄的第一个工作表名为sheet1,则此属性设为""sheet1""")]
        public string SheetName
        {
            get
            {
                return sheetName;
            }
            set
            {
                sheetName = value;
            }
        }
        #endregion

        #region Excel的过滤条件
        private string filter = null;
        [Description(@"Select语句过滤器
例如: 
Name Like '王%'
这是可选的")]
        public string Filter
        {
            get
            {
                return filter;
            }
            set
            {
                filter = value;
            }
        }
        #endregion

        #region 生成XML的NameSpace
        private string nameSpace = null;
        [Description(@"形成XML消息的名称空间
例如：
http://myCompany.com")]
        public string NameSpace
        {
            get
            {
                return nameSpace;
            }
            set
            {
                nameSpace = value;
            }
        }
        #endregion

        #region 生成XML的RootNode
        private string rootNode = null;
        [Description(@"形成XML消息的根节点名称
例如：
Employee")]
        public string RootNode
        {
            get
            {
                return rootNode;
            }
            set
            {
                rootNode = value;
            }
        }
        #endregion

        #region HDR
        /// <summary>
        /// The field starts false, but Load sets HDR to true when the bag holds no value, so a
        /// newly configured component treats the first row as column names.
        /// </summary>
        private bool hDR = false;
        [Description("Excel工作表的第一行是否是列名")]
        public bool HDR
        {
            get
            {
                return hDR;
            }
            set
            {
                hDR = value;
            }
        }
        #endregion

        #endregion

        #region IPersistPropertyBag接口的实现
        public void GetClassID( out Guid classID )
		{
			// Reports this fixed value as the class ID to the persistence host, independent of the
			// Guid attribute on the class.
			classID=new Guid("7eb4ed33-ffc8-440f-bbc2-630c9ac1a852");
		}

		public void InitNew()
		{
		}

        #region 读属性包的数据到组件中
        public void Load( IPropertyBag propertyBag, int errorLog )
		{
			object sheetName = null;
            object filter = null;
            object nameSpace = null;
            object rootNode = null;
            object hdr = null;
			// An ArgumentException from Read ends the reads early and is ignored, so the values
			// not yet read stay null and take the defaults below. Any other exception is rethrown
			// with its message.
			try
			{
				propertyBag.Read("SheetName", out sheetName, 0);
                propertyBag.Read("Filter", out filter, 0);
                propertyBag.Read("NameSpace", out nameSpace, 0);
                propertyBag.Read("RootNode", out rootNode, 0);
                propertyBag.Read("HDR", out hdr, 0);
			    
			}		
			catch(ArgumentException)
			{
			}
			catch(Exception ex)
			{
				throw new ApplicationException( "从propertybag读取属性出错: " + ex.Message );
			}

			// Missing strings become "" rather than null. Execute rejects an empty NameSpace,
			// RootNode or SheetName, so a bag without them is only caught when a message arrives.
			if(sheetName != null) SheetName = (string)sheetName;
			else SheetName = "";
            if (filter != null) Filter = (string)filter;
            else Filter = "";
            if (nameSpace != null) NameSpace = (string)nameSpace;
            else NameSpace = "";
            if (rootNode != null) RootNode = (string)rootNode;
            else RootNode = "";
            if (hdr != null) HDR = (bool)hdr;
            else HDR = true;

			return;
		}
        #endregion

        #region 将组件的属性写到属性包中
        /// <summary>
        /// Writes all five properties whatever clearDirty and saveAllProperties say, using the same
        /// keys Load reads, so a save then load restores the same values.
        /// </summary>
        public void Save( IPropertyBag propertyBag, bool clearDirty, bool saveAllProperties )
		{
			//将属性写到属性包中
			object sheetName = SheetName;
            propertyBag.Write("SheetName", ref sheetName);

            object filter = Filter;
            propertyBag.Write("Filter", ref filter);

            object nameSpace = NameSpace;
            propertyBag.Write("NameSpace", ref nameSpace);

            object rootNode = RootNode;
            propertyBag.Write("RootNode", ref rootNode);

            object hdr = HDR;
            propertyBag.Write("HDR", ref hdr);
        }
        #endregion
        #endregion

        #region IBaseComponent接口的实现

		[Browsable(false)]
		public string Description
		{
			// get工具提示描述
			get
			{
                return "将Excel文件转换成xml的管道组件";
			}
		} 

		[Browsable(false)]
		public string Name
		{
			// 得到组件的友好名称
			get
			{
                return "Excel decoder";
			}
		} 

		[Browsable(false)]
		public string Version
		{
			// 得到版本
			get
			{
				return "1.0";
			}
		}
        #endregion

        #region IComponent接口的实现
        /// <summary>
        /// When the message has no body part, the message is returned unchanged and the success
        /// entry is still logged.
        /// </summary>
        public IBaseMessage Execute( IPipelineContext pContext, IBaseMessage pInMsg )
		{
            EventLog.WriteEntry("Excel decoder", "开始处理Excel文件");
			IBaseMessagePart bodyPart = pInMsg.BodyPart;
			if(bodyPart != null)
			{
                try
                {
                    if (this.NameSpace == "")
                        throw new Exception("Excel decoder 管道组件的NameSpace属性不能为空");
                    if (this.RootNode == "")
                        throw new Exception("Excel decoder 管道组件的RootNode属性不能为空");
                    if (this.SheetName == "")
                        throw new Exception("Excel decoder 管道组件的SheetName属性不能为空");

                    //先把Excel 文件生成本地文件
                    Stream originalStream = bodyPart.Data;
                    // Sizing the buffer from Length requires a stream that reports its length. The
                    // loop is needed because Read may return fewer bytes than asked; it stops at
                    // end of stream.
                    byte[] originalBuffer = new byte[originalStream.Length];
                    int offset = 0;
                    while (offset < originalBuffer.Length)
                    {
                        int read = originalStream.Read(originalBuffer, offset, originalBuffer.Length - offset);
                        if (read <= 0)
                            break;
                        offset += read;
                    }
                    string tempPath = @"c:\Temp\";
                    if (!Directory.Exists(tempPath))
                        Directory.CreateDirectory(tempPath);
                    // GetRandomFileName gives an 8.3 name, and its first eight characters become
                    // the base name, e.g. c:\Temp\k3f9x2qa.xls. Because of CreateNew, the
                    // constructor throws rather than overwrite if that file already exists.
                    string filePath = tempPath + Path.GetRandomFileName().Substring(0, 8) + ".xls";
                    FileStream fileStream = new FileStream(filePath, System.IO.FileMode.CreateNew);
                    fileStream.Write(originalBuffer, 0, originalBuffer.Length);
                    fileStream.Close();

                    //制作链接字串
                    string connectString = @"Provider=Microsoft.Jet.OLEDB.4.0;Extended Properties='Excel 8.0;";
                    if (this.HDR)
                        connectString = connectString + "HDR=yes;";
                    else
                        connectString = connectString + "HDR=no;";
                    // With HDR true the result is Provider=Microsoft.Jet.OLEDB.4.0;Extended
                    // Properties='Excel 8.0;HDR=yes;IMEX=1';Data Source=c:\Temp\k3f9x2qa.xls. The
                    // single quotes keep the three Excel options together as one property value.
                    connectString = connectString + "IMEX=1'" + @";Data Source=" + filePath;

                    //制作查询字串
                    string queryString = "select * from [" + SheetName + "$]";
                    if ((Filter != null) && (Filter != ""))
                        queryString = queryString + " where " + Filter;

                    //查询的结果放到DataTable中，然后写成xml形式
                    OleDbConnection connect = new OleDbConnection(connectString);
                    OleDbDataAdapter adapter = new OleDbDataAdapter(queryString, connect);
                    DataTable dataTable = new DataTable();
                    try
                    {
                        // Fill opens and closes the connection itself. The finally removes the
                        // temporary file whether the query succeeds or throws.
                        adapter.Fill(dataTable);
                        // The table name becomes the element name of each row in the XML that
                        // WriteXml produces.
                        dataTable.TableName = sheetName;
                        adapter.Dispose();
                    }
                    finally
                    {
                        //删除临时文件
                        File.Delete(filePath);
                    }

                    //从dataTable中得到xml结果
                    StringWriter writer = new StringWriter();
                    dataTable.WriteXml(writer);
                    //将生成的XML放到指定的根节点下
                    XmlDocument origDoc = new XmlDocument();
                    origDoc.LoadXml(writer.ToString());
                    XmlDocument newDoc = new XmlDocument();
                    // The root gets the ns0 prefix with NameSpace as its URI, e.g. <ns0:Employee
                    // xmlns:ns0="...">.
                    XmlElement rootNode = newDoc.CreateElement("ns0", RootNode, NameSpace);
                    newDoc.AppendChild(rootNode);
                    // Copies only the rows under the first node of the DataTable output into the
                    // new root. As the copied markup has no prefix and the root declares no
                    // default namespace, the row and column elements stay unqualified.
                    newDoc.FirstChild.InnerXml = origDoc.FirstChild.InnerXml;

                    //将调整完成的XmlDocument存为流，然后使用bodyPart.Data = wrappedMessageStream
                    //实现对bodyPart.Data的替换。
                    Stream wrappedMessageStream = new MemoryStream();
                    newDoc.Save(wrappedMessageStream);
                    // The stream is rewound after saving so that later pipeline stages read the
                    // XML from its start.
                    wrappedMessageStream.Position = 0;
                    bodyPart.Data = wrappedMessageStream;
                    // Registering the stream with the context's resource tracker ties its lifetime
                    // to the pipeline.
                    pContext.ResourceTracker.AddResource(wrappedMessageStream);
                }
                catch (Exception ex)
                {
                    string description = "Excel decoder Component 抛出异常。" + "\r来源：" + ex.Source + "\r详细信息：" + ex.Message;
                    EventLog.WriteEntry("Excel decoder", description);
                    // The error is logged to the event log before it is rethrown to the pipeline.
                    throw ex;
                }
			}
			// 将消息放回管道
			EventLog.WriteEntry("Excel decoder", "Excel decoder Component 成功完成！");
			return pInMsg;
		}
        #endregion

        #region IComponentUI接口的实现
        /// <summary>
        /// Static, so every instance of the component shares the one handle made on first access.
        /// </summary>
        private static IntPtr icon = IntPtr.Zero;
        [Browsable(false)]
        public IntPtr Icon
		{
			get
			{
				// The native icon handle is made once; later calls hand out the same handle.
				if (icon != IntPtr.Zero)
					return icon;
				ResourceManager rm = new ResourceManager("ExcelPipelineComponent.Resource", System.Reflection.Assembly.GetExecutingAssembly() );
				Bitmap bmp = (Bitmap)rm.GetObject("EXCEL");
				// GetHicon makes a native icon from the bitmap, so the bitmap can be disposed
				// right after.
				icon = bmp.GetHicon();
				bmp.Dispose();
				return icon;
			}
		}

		/// <summary>
		/// Returning null gives the designer no validation errors.
		/// </summary>
		public System.Collections.IEnumerator Validate(object projectSystem)
		{
			// 返回错误列表，此处不做验证
			return null;
		}
        #endregion

    }
}
