// Stand-in for the game's ZDO: a networked object's data (position, owner, values by hash); its strings and byte arrays live in ZDOExtraData.
using System;
using UnityEngine;

public class ZDO
{
    public ZDOID m_uid;
    public uint DataRevision;

    private Vector3 m_position;
    private Quaternion m_rotation = Quaternion.identity;
    private int m_prefab;
    private long m_owner;
    /// <summary>
    /// Ints stay on this object, while strings and byte arrays go through ZDOExtraData; the game
    /// keeps every value kind there.
    /// </summary>
    private readonly BinarySearchDictionary<int, int> m_ints = new BinarySearchDictionary<int, int>();
    private readonly BinarySearchDictionary<int, string> m_strings;
    private readonly BinarySearchDictionary<int, byte[]> m_byteArrays;

    internal ZDO(ZDOID id)
    {
        m_uid = id;
        m_strings = ZDOExtraData.NewStrings(id);
        m_byteArrays = ZDOExtraData.NewByteArrays(id);
    }

    public Vector3 GetPosition() => m_position;
    public void SetPosition(Vector3 pos) => m_position = pos;
    public void SetRotation(Quaternion rot) => m_rotation = rot;
    public int GetPrefab() => m_prefab;
    public void SetPrefab(int prefab) => m_prefab = prefab;
    public long GetOwner() => m_owner;
    public void SetOwner(long uid) => m_owner = uid;

    public int GetInt(int hash, int defaultValue) => Get(m_ints, hash, defaultValue);
    public string GetString(int hash, string defaultValue = "") => Get(m_strings, hash, defaultValue);
    public byte[] GetByteArray(int hash, byte[] defaultValue) => Get(m_byteArrays, hash, defaultValue);
    public bool GetBool(int hash, bool defaultValue) => GetInt(hash, defaultValue ? 1 : 0) != 0;

    public void Set(int hash, int value) => m_ints[hash] = value;
    public void Set(int hash, string value) => m_strings[hash] = value;
    public void Set(int hash, byte[] value) => m_byteArrays[hash] = value;
    public void Set(int hash, bool value) => Set(hash, value ? 1 : 0);

    private static T Get<T>(BinarySearchDictionary<int, T> values, int hash, T defaultValue) =>
        values.TryGetValue(hash, out T value) ? value : defaultValue;

    /// <summary>
    /// Writes a simpler layout than the game's ZDO: position, four rotation floats, prefab, then
    /// each value table as a count and key-value pairs.
    /// </summary>
    public void Serialize(ZPackage pkg)
    {
        pkg.Write(m_position);
        pkg.Write(m_rotation.x);
        pkg.Write(m_rotation.y);
        pkg.Write(m_rotation.z);
        pkg.Write(m_rotation.w);
        pkg.Write(m_prefab);
        Write(pkg, m_ints, pkg.Write);
        Write(pkg, m_strings, pkg.Write);
        Write(pkg, m_byteArrays, pkg.Write);
    }

    public void Deserialize(ZPackage pkg)
    {
        m_position = pkg.ReadVector3();
        m_rotation = new Quaternion(pkg.ReadSingle(), pkg.ReadSingle(), pkg.ReadSingle(), pkg.ReadSingle());
        m_prefab = pkg.ReadInt();
        Read(pkg, m_ints, pkg.ReadInt);
        Read(pkg, m_strings, pkg.ReadString);
        Read(pkg, m_byteArrays, pkg.ReadByteArray);
    }

    private static void Write<T>(ZPackage pkg, BinarySearchDictionary<int, T> values, Action<T> write)
    {
        pkg.Write(values.Count);
        foreach (var value in values)
        {
            pkg.Write(value.Key);
            write(value.Value);
        }
    }

    private static void Read<T>(ZPackage pkg, BinarySearchDictionary<int, T> values, Func<T> read)
    {
        values.Clear();
        for (int n = pkg.ReadInt(); n > 0; n--) values[pkg.ReadInt()] = read();
    }
}
