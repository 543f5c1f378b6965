/*
 * Holds one named double and a persistent flag, written as name, value, flag and read back in that
 * order whatever the version.
 */
using System.IO;

namespace Gameplay.Values;

public class BaseValue
{
    public string Name;
    public double Value;
    public bool Persistent;
    
    public void Save(BinaryWriter writer)
    {
        writer.Write(Name);
        writer.Write(Value);
        writer.Write(Persistent);
    }
    
    public void Load(BinaryReader reader, uint version)
    {
        Name = reader.ReadString();
        Value = reader.ReadDouble();
        Persistent = reader.ReadBoolean();
    }
}
