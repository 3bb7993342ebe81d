// Stand-in for the game's ZRpc: named calls to one peer; the socket is an in-memory queue the host empties and fills.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class ZRpc
{
    // What Invoke sent, for the host to take and hand to the other side.
    public readonly Queue<ZPackage> m_sent = new Queue<ZPackage>();

    private readonly Dictionary<string, Delegate> m_functions = new Dictionary<string, Delegate>();

    public void Register<T>(string name, Action<ZRpc, T> f) => m_functions[name] = f;

    public void Invoke(string method, params object[] parameters)
    {
        var pkg = new ZPackage();
        pkg.Write(method);
        Serialize(pkg, parameters);
        m_sent.Enqueue(pkg);
    }

    // The host's side of the socket: a package from the other side runs the handler registered under its name.
    public void HandlePackage(ZPackage pkg)
    {
        pkg = new ZPackage(pkg.GetArray());
        if (m_functions.TryGetValue(pkg.ReadString(), out Delegate f)) Call(f, this, pkg);
    }

    internal static void Serialize(ZPackage pkg, object[] parameters)
    {
        foreach (object p in parameters)
        {
            switch (p)
            {
                case ZPackage v: pkg.Write(v); break;
                case string v: pkg.Write(v); break;
                case Vector3 v: pkg.Write(v); break;
                case UserInfo v: pkg.Write(v.UserId.Id); break;
                default: pkg.Write(Convert.ToInt32(p)); break;
            }
        }
    }

    // Reads the handler's parameters after the first (the caller) in the types it declares.
    internal static void Call(Delegate f, object caller, ZPackage pkg)
    {
        ParameterInfo[] types = f.GetType().GetMethod("Invoke").GetParameters();
        var args = new object[types.Length];
        args[0] = caller;
        for (int i = 1; i < args.Length; i++)
        {
            Type t = types[i].ParameterType;
            args[i] = t == typeof(ZPackage) ? pkg.ReadPackage()
                : t == typeof(string) ? pkg.ReadString()
                : t == typeof(Vector3) ? pkg.ReadVector3()
                : t == typeof(UserInfo) ? new UserInfo { UserId = new Splatform.PlatformUserID(pkg.ReadString()) }
                : t.IsEnum ? Enum.ToObject(t, pkg.ReadInt()) : (object)pkg.ReadInt();
        }
        f.DynamicInvoke(args);
    }
}
