// Stand-in for the host objects that BizTalk Server hands to a pipeline component: the property
// bag of its settings, the message with its body part, and the pipeline context.
using System;
using System.Collections.Generic;
using System.IO;

using Microsoft.BizTalk.Component.Interop;
using Microsoft.BizTalk.Message.Interop;

namespace Microsoft.BizTalk.Component
{
    #region 属性包
    public class PropertyBag : IPropertyBag
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public void Read(string propName, out object ptrVar, int errorLog)
        {
            // A name that the bag does not hold raises ArgumentException, as the host's bag does.
            if (!properties.TryGetValue(propName, out ptrVar))
                throw new ArgumentException("属性包中没有属性: " + propName, "propName");
        }

        public void Write(string propName, ref object ptrVar)
        {
            properties[propName] = ptrVar;
        }
    }
    #endregion

    #region 消息
    public class MessagePart : IBaseMessagePart
    {
        public Stream Data { get; set; }
    }

    public class Message : IBaseMessage
    {
        public IBaseMessagePart BodyPart { get; set; }
    }
    #endregion

    #region 管道上下文
    /// <summary>
    /// Disposes the resources it was handed when the host is done with the message.
    /// </summary>
    public class PipelineContext : IPipelineContext, IResourceTracker, IDisposable
    {
        private readonly List<IDisposable> resources = new List<IDisposable>();

        public IResourceTracker ResourceTracker
        {
            get
            {
                return this;
            }
        }

        public void AddResource(object resource)
        {
            resources.Add((IDisposable)resource);
        }

        public void Dispose()
        {
            foreach (IDisposable resource in resources)
                resource.Dispose();
        }
    }
    #endregion
}
