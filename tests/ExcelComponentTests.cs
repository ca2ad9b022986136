#region 使用命名空间声明
using System;
using System.IO;
using System.Xml;

using Microsoft.BizTalk.Component;
using Xunit;
#endregion

namespace ExcelPipelineComponent.Tests
{
    public class ExcelComponentTests
    {
        #region 辅助方法
        // As the host does: the settings go through Save into a property bag and Load out of it.
        private static ExcelComponent Load(string sheetName, string filter, string nameSpace, bool hdr)
        {
            // RootNode is fixed to Employee for every test, so the output root is always
            // ns0:Employee.
            ExcelComponent designer = new ExcelComponent();
            designer.SheetName = sheetName;
            designer.Filter = filter;
            designer.NameSpace = nameSpace;
            designer.RootNode = "Employee";
            designer.HDR = hdr;
            PropertyBag propertyBag = new PropertyBag();
            designer.Save(propertyBag, true, true);
            ExcelComponent component = new ExcelComponent();
            // Loading into a fresh instance proves that the values came from the bag and not from
            // fields set on the designer.
            component.Load(propertyBag, 0);
            return component;
        }

        private static Message BookMessage()
        {
            Message message = new Message();
            message.BodyPart = new MessagePart();
            // The path is relative, so Book.xls must sit in the current directory when the tests
            // run.
            message.BodyPart.Data = new MemoryStream(File.ReadAllBytes("Book.xls"));
            return message;
        }

        private static XmlDocument Execute(string sheetName, string filter, bool hdr)
        {
            // The result is loaded inside the block so that the output is read before the context
            // disposes the resources registered with it.
            using (PipelineContext context = new PipelineContext())
            {
                XmlDocument result = new XmlDocument();
                result.Load(Load(sheetName, filter, "http://myCompany.com", hdr).Execute(context, BookMessage()).BodyPart.Data);
                return result;
            }
        }
        #endregion

        #region 属性包
        [Fact]
        public void SettingsComeBackThroughLoad()
        {
            ExcelComponent component = Load("Staff", "Age > 30", "http://myCompany.com", false);
            Assert.Equal(new object[] { "Staff", "Age > 30", "http://myCompany.com", "Employee", false },
                new object[] { component.SheetName, component.Filter, component.NameSpace, component.RootNode, component.HDR });

            // The stub bag's Read throws for every name here. Load must therefore fall back to
            // defaults for all five settings: four empty strings and HDR true.
            component.Load(new PropertyBag(), 0);
            Assert.Equal(new object[] { "", "", "", "", true },
                new object[] { component.SheetName, component.Filter, component.NameSpace, component.RootNode, component.HDR });
        }
        #endregion

        #region 管道设计器
        [Fact]
        public void IconIsMadeFromTheEmbeddedBitmap()
        {
            Assert.NotEqual(IntPtr.Zero, new ExcelComponent().Icon);
        }
        #endregion

        #region Execute
        [Fact]
        public void ExecuteConvertsTheRowsThatMatchTheFilter()
        {
            // The filter becomes the where clause, and only one Staff row matches both conditions,
            // so the root holds a single Staff element.
            XmlDocument result = Execute("Staff", "Name Like '王%' AND Age > 30", true);

            Assert.Equal("ns0:Employee", result.DocumentElement.Name);
            Assert.Equal("http://myCompany.com", result.DocumentElement.NamespaceURI);
            Assert.Equal("<Staff><Name>王小明</Name><Age>35</Age><City>北京</City></Staff>", result.DocumentElement.InnerXml);
        }

        [Fact]
        public void ExecuteWithoutHeaderRowNamesTheColumnsF1ToFn()
        {
            // With HDR off, the sheet's header line becomes the first of four rows, and its cells
            // become values under F1 to F3.
            XmlNodeList rows = Execute("Staff", "", false).DocumentElement.ChildNodes;

            Assert.Equal(4, rows.Count);
            Assert.Equal("<F1>Name</F1><F2>Age</F2><F3>City</F3>", rows[0].InnerXml);
        }

        [Fact]
        public void ExecuteRefusesAnEmptyNameSpaceAndAnUnknownSheetWithoutLeavingItsTemporaryFile()
        {
            Exception refused = Assert.ThrowsAny<Exception>(() => Load("Staff", "", "", true).Execute(new PipelineContext(), BookMessage()));
            Assert.Equal("Excel decoder 管道组件的NameSpace属性不能为空", refused.Message);

            // The folder that this path resolves to on the current platform is counted for .xls
            // files before and after a failed Execute. Equal counts show the temporary copy is
            // removed even when the sheet is missing.
            string tempFolder = Path.GetDirectoryName(Path.GetFullPath(@"c:\Temp\x.xls"));
            int tempFiles = Directory.GetFiles(tempFolder, "*.xls").Length;
            Assert.ThrowsAny<Exception>(() => Execute("Nope", "", true));
            Assert.Equal(tempFiles, Directory.GetFiles(tempFolder, "*.xls").Length);
        }

        [Fact]
        public void ExecuteReturnsAMessageWithoutBodyPartUnchanged()
        {
            Message message = new Message();

            // The namespace here is empty, yet nothing is thrown. A message without a body part is
            // therefore returned as the same object before the NameSpace check is reached.
            Assert.Same(message, Load("Staff", "", "", true).Execute(new PipelineContext(), message));
        }
        #endregion
    }
}
