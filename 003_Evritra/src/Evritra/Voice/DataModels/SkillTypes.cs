using System.Runtime.Serialization;

namespace Evritra.Voice.DataModels
{
    /// <summary>
    /// The outcome of a skill or module operation. Names that the folders use for the same
    /// outcome share one value.
    /// </summary>
    public enum ProcessResult
    {
        Success = 0,
        Ok = Success,
        Successful = Success,
        SUCCESS = Success,
        Failed = 1,
        Fail = Failed,
        Failure = Failed,
        FAILURE = Failed,
        NotSuccessful = Failed,
        Unsupported = 2,
        NotSupported = Unsupported,
        UNSUPPORTED = Unsupported,
        Error = 3,
        ClientError = 4,
        Degraded = 5,
        FailedActionExecution = 6,
        NotExecutedAssistableState = 7,
        NoResponse = 8,
        Processing = 9,
    }

    /// <summary>
    /// How the response of a skill is spoken.
    /// </summary>
    public enum SkillTTSType
    {
        None = 0,
        Text,
        SSML,
        Play,
        EndOfConversation,
    }

    /// <summary>
    /// An action that a skill result asks its receiver to carry out.
    /// </summary>
    [DataContract]
    public class SkillResultActionData
    {
        [DataMember] public string ActionName { get; set; }

        [DataMember] public string ActionData { get; set; }

        [DataMember] public object ActionItem { get; set; }
    }
}

namespace Evritra.Voice.DataModels.FaceData
{
    /// <summary>
    /// Marks the face data models' namespace, which holds no model in this product.
    /// </summary>
    internal static class FaceDataModels
    {
    }
}
