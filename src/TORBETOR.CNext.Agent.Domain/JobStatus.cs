/*
 * States a job can be in: waiting, in progress, or ended as canceled, completed or failed.
 */
namespace TORBETOR.CNext.Agent.Domain
{
    public enum JobStatus
    {
        Waiting, InProgress, Canceled, Completed, Failed
    }
}
