// A small replacement for XML-RPC.NET (namespace CookComputing.XmlRpc), written for Welveno; it is
// not the original library. It keeps only what Welveno uses: XmlRpcStruct, the XmlRpcUrl and
// XmlRpcMethod attributes, XmlRpcClientProtocol and XmlRpcProxyGen.Create, which builds at run
// time a client class for an interface whose methods carry [XmlRpcMethod].

using System;
using System.Collections;
using System.Reflection;
using System.Reflection.Emit;

namespace CookComputing.XmlRpc
{
    /// <summary>An XML-RPC struct: member names mapped to values.</summary>
    public class XmlRpcStruct : Hashtable
    {
    }

    /// <summary>The default URL of the service behind an interface.</summary>
    [AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
    public class XmlRpcUrlAttribute : Attribute
    {
        private string uri;

        public XmlRpcUrlAttribute(string uri)
        {
            this.uri = uri;
        }

        public string Uri
        {
            get { return uri; }
        }
    }

    /// <summary>The XML-RPC method name that an interface method calls.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class XmlRpcMethodAttribute : Attribute
    {
        private string method;

        public XmlRpcMethodAttribute(string method)
        {
            this.method = method;
        }

        public string Method
        {
            get { return method; }
        }
    }

    /// <summary>Thrown when the server answers a call with a fault.</summary>
    public class XmlRpcFaultException : Exception
    {
        private int faultCode;
        private string faultString;

        public XmlRpcFaultException(int faultCode, string faultString)
            : base("Server returned a fault exception: [" + faultCode + "] " + faultString)
        {
            this.faultCode = faultCode;
            this.faultString = faultString;
        }

        public int FaultCode
        {
            get { return faultCode; }
        }

        public string FaultString
        {
            get { return faultString; }
        }
    }

    /// <summary>Builds client objects for XML-RPC interfaces.</summary>
    public static class XmlRpcProxyGen
    {
        private static readonly object sync = new object();
        private static ModuleBuilder module;
        private static Hashtable proxyTypes = new Hashtable();

        /// <summary>
        /// Returns a new object that implements the public interface itf and derives from
        /// XmlRpcClientProtocol. Its Url starts as the interface's [XmlRpcUrl], if any.
        /// </summary>
        public static object Create(Type itf)
        {
            if (itf == null)
                throw new ArgumentNullException("itf");
            if (!itf.IsInterface)
                throw new ArgumentException(itf.FullName + " is not an interface", "itf");

            Type proxyType;
            lock (sync)
            {
                proxyType = (Type)proxyTypes[itf];
                if (proxyType == null)
                {
                    proxyType = BuildProxyType(itf);
                    proxyTypes[itf] = proxyType;
                }
            }

            XmlRpcClientProtocol proxy = (XmlRpcClientProtocol)Activator.CreateInstance(proxyType);
            XmlRpcUrlAttribute urlAttr =
                (XmlRpcUrlAttribute)Attribute.GetCustomAttribute(itf, typeof(XmlRpcUrlAttribute));
            if (urlAttr != null)
                proxy.Url = urlAttr.Uri;
            return proxy;
        }

        // Emits: class <itf>Proxy : XmlRpcClientProtocol, itf, where each method does
        //   return (R)Invoke("xml-rpc name", typeof(R), new object[] { arg1, arg2, ... });
        private static Type BuildProxyType(Type itf)
        {
            if (module == null)
            {
                AssemblyName name = new AssemblyName("CookComputing.XmlRpc.Proxies");
                AssemblyBuilder assembly =
                    AssemblyBuilder.DefineDynamicAssembly(name, AssemblyBuilderAccess.Run);
                module = assembly.DefineDynamicModule(name.Name);
            }

            TypeBuilder type = module.DefineType(
                "CookComputing.XmlRpc.Proxies." + itf.FullName.Replace('+', '.') + "Proxy" + proxyTypes.Count,
                TypeAttributes.Public | TypeAttributes.Class | TypeAttributes.Sealed,
                typeof(XmlRpcClientProtocol),
                new Type[] { itf });
            type.DefineDefaultConstructor(MethodAttributes.Public);

            MethodInfo invoke = typeof(XmlRpcClientProtocol).GetMethod("Invoke",
                BindingFlags.Instance | BindingFlags.NonPublic, null,
                new Type[] { typeof(string), typeof(Type), typeof(object[]) }, null);
            MethodInfo getTypeFromHandle = typeof(Type).GetMethod("GetTypeFromHandle");

            ArrayList itfs = new ArrayList();
            itfs.Add(itf);
            itfs.AddRange(itf.GetInterfaces());
            foreach (Type t in itfs)
            {
                foreach (MethodInfo m in t.GetMethods())
                {
                    EmitMethod(type, t, m, invoke, getTypeFromHandle);
                }
            }

            return type.CreateType();
        }

        private static void EmitMethod(TypeBuilder type, Type itf, MethodInfo m,
            MethodInfo invoke, MethodInfo getTypeFromHandle)
        {
            if (m.IsGenericMethodDefinition)
                throw new NotSupportedException("Generic method " + m.Name + " is not supported");

            ParameterInfo[] ps = m.GetParameters();
            Type[] paramTypes = new Type[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                if (ps[i].ParameterType.IsByRef)
                    throw new NotSupportedException("ref/out parameter in " + m.Name + " is not supported");
                paramTypes[i] = ps[i].ParameterType;
            }

            string rpcName = m.Name;
            XmlRpcMethodAttribute attr =
                (XmlRpcMethodAttribute)Attribute.GetCustomAttribute(m, typeof(XmlRpcMethodAttribute));
            if (attr != null && attr.Method != null && attr.Method.Length > 0)
                rpcName = attr.Method;

            // Explicit implementation, so equal names in two interfaces do not clash.
            MethodBuilder mb = type.DefineMethod(
                itf.FullName + "." + m.Name,
                MethodAttributes.Private | MethodAttributes.Virtual | MethodAttributes.Final
                    | MethodAttributes.HideBySig | MethodAttributes.NewSlot,
                m.ReturnType, paramTypes);
            ILGenerator il = mb.GetILGenerator();

            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldstr, rpcName);
            il.Emit(OpCodes.Ldtoken, m.ReturnType);
            il.Emit(OpCodes.Call, getTypeFromHandle);
            il.Emit(OpCodes.Ldc_I4, ps.Length);
            il.Emit(OpCodes.Newarr, typeof(object));
            for (int i = 0; i < ps.Length; i++)
            {
                il.Emit(OpCodes.Dup);
                il.Emit(OpCodes.Ldc_I4, i);
                il.Emit(OpCodes.Ldarg, (short)(i + 1));
                if (paramTypes[i].IsValueType)
                    il.Emit(OpCodes.Box, paramTypes[i]);
                il.Emit(OpCodes.Stelem_Ref);
            }
            il.Emit(OpCodes.Call, invoke);

            if (m.ReturnType == typeof(void))
                il.Emit(OpCodes.Pop);
            else if (m.ReturnType.IsValueType)
                il.Emit(OpCodes.Unbox_Any, m.ReturnType);
            else
                il.Emit(OpCodes.Castclass, m.ReturnType);
            il.Emit(OpCodes.Ret);

            type.DefineMethodOverride(mb, m);
        }
    }
}
