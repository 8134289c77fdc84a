/*
 * Describes one patcher release, serialized to XML as a PatcherInfo element with version, url and
 * sha children. Equality, hashing and cloning use only those three values. PathLocal is ignored by
 * them, and Clone leaves it null.
 */
using System;
using System.Xml.Serialization;

namespace OfflinePatcher.Model;

[Serializable, XmlRoot("PatcherInfo")]
public class PatcherData : ICloneable, IEquatable<PatcherData>
{
    [XmlElement("version")]
    public string Version { get; set; }
    [XmlElement("url")]
    public string Url { get; set; }
    [XmlElement("sha")]
    public string Sha { get; set; }
    
    public string PathLocal { get; set; }

    public object Clone()
    {
        return new PatcherData()
        {
            Version = Version,
            Url = Url,
            Sha = Sha
        };
    }

    public bool Equals(PatcherData? other)
    {
        if (other == null)
            return false;

        if (ReferenceEquals(this, other))
            return true;

        return Version == other.Version && Url == other.Url && Sha == other.Sha;
    }

    public override bool Equals(object? obj)
    {
        if (obj == null)
            return false;

        if (ReferenceEquals(this, obj))
            return true;

        if (obj.GetType() != GetType())
            return false;

        return Equals((PatcherData)obj);
    }

    public override int GetHashCode()
    {
        // Hashes the same three strings that Equals compares, so equal instances hash alike, and
        // null members are allowed.
        return new Tuple<string, string, string>(Version, Url, Sha).GetHashCode();
    }
}
