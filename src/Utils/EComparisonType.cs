using System;

namespace Utils
{
    /// <summary>
    /// How ExtensionMethods.Compare tests a value against a threshold. Serialized by position, so
    /// append only.
    /// </summary>
    [Serializable]
    public enum EComparisonType
    {
        Equal,
        NotEqual,
        Greater,
        GreaterOrEqual,
        Less,
        LessOrEqual
    }
}
