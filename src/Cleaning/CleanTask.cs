/*
 * Base for cleaning tasks: StartTask runs the subclass's DoTask synchronously with IsRunning true,
 * StopTask only clears that flag, and subclasses poll IsRunning and report progress through
 * CleanEvent.
 */
namespace SCleaner.Cleaning
{
    public abstract class CleanTask
    {
        public event CleanEventHandler CleanEvent;
        protected void CallCleanEvent(CleanTaskInfo task)
        {
            if (CleanEvent != null)
                CleanEvent(task);
        }
        protected abstract void DoTask();

        public CleanTask()
        {

        }

        public void StartTask()
        {
            IsRunning = true;
            DoTask();
            IsRunning = false;
        }

        public void StopTask()
        {
            IsRunning = false;
        }

        public bool IsRunning { get; protected set; }
    };
}
