using System.Runtime.Serialization;

namespace Evritra.Voice.DataModels
{
    /// <summary>
    /// A DCCS cognition result: the intent that a skill module performs.
    /// </summary>
    [DataContract]
    public class DCCSResponseData
    {
        [DataMember] public string Version { get; set; }

        [DataMember] public string Module { get; set; }

        [DataMember] public string Action { get; set; }

        [DataMember] public PropertyData[] Properties { get; set; }
    }

    /// <summary>
    /// One property of a DCCS result: a key with its values.
    /// </summary>
    [DataContract]
    public class PropertyData
    {
        [DataMember] public string Key { get; set; }

        [DataMember] public string[] Values { get; set; }
    }
}

// ValueHelper imports this namespace, which holds nothing of its own.
namespace Evritra.Voice.DataModels.DCCS { }
