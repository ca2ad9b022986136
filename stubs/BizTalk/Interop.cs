// Stand-in for the BizTalk Server pipeline interfaces that ExcelComponent implements and calls
// (BizTalk is Windows-only and no registry serves it). Called members only.
using System;
using System.Collections;
using System.IO;

using Microsoft.BizTalk.Message.Interop;

namespace Microsoft.BizTalk.Message.Interop
{
    public interface IBaseMessage
    {
        IBaseMessagePart BodyPart { get; }
    }

    public interface IBaseMessagePart
    {
        Stream Data { get; set; }
    }
}

namespace Microsoft.BizTalk.Component.Interop
{
    #region 组件接口
    public interface IBaseComponent
    {
        string Description { get; }
        string Name { get; }
        string Version { get; }
    }

    public interface IComponent
    {
        IBaseMessage Execute(IPipelineContext pContext, IBaseMessage pInMsg);
    }

    public interface IPersistPropertyBag
    {
        void GetClassID(out Guid classID);
        void InitNew();
        void Load(IPropertyBag propertyBag, int errorLog);
        void Save(IPropertyBag propertyBag, bool clearDirty, bool saveAllProperties);
    }

    public interface IComponentUI
    {
        IntPtr Icon { get; }
        IEnumerator Validate(object projectSystem);
    }
    #endregion

    #region 宿主接口
    public interface IPropertyBag
    {
        void Read(string propName, out object ptrVar, int errorLog);
        void Write(string propName, ref object ptrVar);
    }

    public interface IPipelineContext
    {
        IResourceTracker ResourceTracker { get; }
    }

    public interface IResourceTracker
    {
        void AddResource(object resource);
    }
    #endregion

    #region 组件类别
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ComponentCategoryAttribute : Attribute
    {
        public ComponentCategoryAttribute(string category)
        {
        }
    }

    public static class CategoryTypes
    {
        /// <summary>
        /// Each constant here holds its own name; in BizTalk these category IDs are GUID strings.
        /// </summary>
        public const string CATID_Any = "CATID_Any";
        public const string CATID_PipelineComponent = "CATID_PipelineComponent";
    }
    #endregion
}
