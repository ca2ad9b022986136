// The start: does BizTalk's part and no more. Usage: example.exe FILE.xls [Name=Value ...]
// with the settings SheetName, Filter, NameSpace, RootNode and HDR=true|false.
#region 使用命名空间声明
using System;
using System.ComponentModel;
using System.IO;

using Microsoft.BizTalk.Component;
using Microsoft.BizTalk.Message.Interop;
#endregion

namespace ExcelPipelineComponent
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                // 管道设计器: 在属性表中设置组件的属性，然后存入属性包
                ExcelComponent designer = new ExcelComponent();
                designer.InitNew();
                PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(designer);
                // Arguments from the second on are Name=Value pairs. The name picks a designer
                // property, and the text after the first '=' goes through that property's type
                // converter, so HDR=false becomes a bool. An argument without '=' makes Substring
                // throw, which ends in exit code 1.
                for (int i = 1; i < args.Length; i++)
                {
                    int equals = args[i].IndexOf('=');
                    PropertyDescriptor property = properties[args[i].Substring(0, equals)];
                    property.SetValue(designer, property.Converter.ConvertFromInvariantString(args[i].Substring(equals + 1)));
                }
                PropertyBag propertyBag = new PropertyBag();
                // Saving from one instance and loading into a second is the route the host takes,
                // so the run sees only what the bag carries.
                designer.Save(propertyBag, true, true);

                // 管道运行时: 从属性包读取属性，然后处理消息
                ExcelComponent component = new ExcelComponent();
                component.Load(propertyBag, 0);
                MessagePart bodyPart = new MessagePart();
                // The workbook is read whole into memory, so the body stream does not keep the
                // file open.
                bodyPart.Data = new MemoryStream(File.ReadAllBytes(args[0]));
                Message message = new Message();
                message.BodyPart = bodyPart;
                using (PipelineContext context = new PipelineContext())
                {
                    IBaseMessage outMsg = component.Execute(context, message);
                    // The output is read inside the using block, before the context disposes what
                    // was handed to its ResourceTracker.
                    Console.WriteLine(new StreamReader(outMsg.BodyPart.Data).ReadToEnd());
                }
                return 0;
            }
            catch (Exception ex)
            {
                // Every failure, such as a missing file or an unknown property name, is reported
                // as its message alone.
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
        }
    }
}
