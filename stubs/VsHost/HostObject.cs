/*
 * Part of the stand-in for Visual Studio (the host program), doing only the host's part: one object
 * of the host as the package sees it through a COM interface. It is a RealProxy whose transparent
 * proxy can be cast to the interfaces it is given (IRemotingTypeInfo.CanCastTo) and that answers
 * only the members the host sets up, by name; any other member throws NotImplementedException
 * naming it. Like a call to the shell's COM objects, a call from another thread runs on the thread
 * of the main window.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows.Forms;

namespace VsHost
{
    public sealed class HostObject : RealProxy, IRemotingTypeInfo
    {
        private readonly Type[] types;
        private readonly Dictionary<string, Func<object[], object>> members = new Dictionary<string, Func<object[], object>>();

        public HostObject(string name, params Type[] types)
            : base(types[0])
        {
            this.types = types;
            TypeName = name;
        }

        /// <summary>The control whose thread runs the calls (the main window).</summary>
        public static Control UiThread { get; set; }

        public string TypeName { get; set; }

        /// <summary>What the host keeps with the object (a frame, a text view).</summary>
        public object Tag { get; set; }

        /// <summary>The object as handed to the package.</summary>
        public object Object
        {
            get { return GetTransparentProxy(); }
        }

        /// <summary>The host object behind an object the package handed back, or null.</summary>
        public static HostObject Of(object o)
        {
            return o != null && RemotingServices.IsTransparentProxy(o) ? RemotingServices.GetRealProxy(o) as HostObject : null;
        }

        /// <summary>Answers the method (or "get_Name" accessor) with the body, given the arguments; out
        /// and ref arguments are set in the array.</summary>
        public HostObject On(string member, Func<object[], object> body)
        {
            members[member] = body;
            return this;
        }

        public HostObject Get(string property, Func<object> getter)
        {
            return On("get_" + property, a => getter());
        }

        public HostObject Value(string property, object value)
        {
            return On("get_" + property, a => value);
        }

        public bool CanCastTo(Type fromType, object o)
        {
            foreach (Type type in types)
            {
                if (fromType.IsAssignableFrom(type))
                {
                    return true;
                }
            }
            return false;
        }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            MethodInfo method = (MethodInfo)call.MethodBase;
            object[] args = call.Args;
            try
            {
                object result;
                Func<object[], object> body;
                if (method.DeclaringType == typeof(object))
                {
                    result = method.Name == "Equals" ? (object)ReferenceEquals(args[0], Object)
                        : method.Name == "GetHashCode" ? (object)RuntimeHelpers.GetHashCode(this) : TypeName;
                }
                else if (members.TryGetValue(method.Name, out body))
                {
                    Control ui = UiThread;
                    result = ui != null && !ui.IsDisposed && ui.IsHandleCreated && ui.InvokeRequired
                        ? ui.Invoke(body, new object[] { args }) : body(args);
                }
                else
                {
                    throw new NotImplementedException("VsHost does not provide " + TypeName + "." + method.Name);
                }

                ParameterInfo[] parameters = method.GetParameters();
                for (int i = 0; i < parameters.Length; i++)
                {
                    Type type = parameters[i].ParameterType.GetElementType();
                    if (parameters[i].ParameterType.IsByRef && args[i] == null && type.IsValueType)
                    {
                        args[i] = Activator.CreateInstance(type);
                    }
                }
                return new ReturnMessage(Convert(result, method.ReturnType), args, args.Length, call.LogicalCallContext, call);
            }
            catch (Exception e)
            {
                return new ReturnMessage(e is TargetInvocationException && e.InnerException != null ? e.InnerException : e, call);
            }
        }

        private static object Convert(object value, Type type)
        {
            if (type == typeof(void))
            {
                return null;
            }
            if (value == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsEnum && !type.IsInstanceOfType(value))
            {
                return Enum.ToObject(type, value);
            }
            if (type.IsPrimitive && value.GetType() != type)
            {
                return System.Convert.ChangeType(value, type);
            }
            return value;
        }
    }
}
