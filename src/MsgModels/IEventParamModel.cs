namespace ZenveTor.MsgModels
{
    /// <summary>
    /// The event part of a report (ZenveTorParamModel.EventParam); each event model implements it.
    /// </summary>
    public interface IEventParamModel
    {
    }
}
