using System;
using System.ComponentModel;

namespace MainApp.Jobs
{
	/// <summary>
	/// One piece of queued work; JobsService runs its Work on a BackgroundWorker.
	/// </summary>
	public abstract class Job
	{
		public virtual string Description { get { return string.Empty; } }

		public virtual bool HideInSummary { get { return false; } }

		public bool CompletedSuccessfully { get; private set; }

		public Exception Error { get; private set; }

		protected abstract void Work (BackgroundWorker worker, DoWorkEventArgs e);

		/// <summary>
		/// Runs Work on a new BackgroundWorker; completed is called on the thread that called Start.
		/// </summary>
		internal void Start (Action<Job> completed)
		{
			var worker = new BackgroundWorker ();
			worker.DoWork += (sender, e) => Work (worker, e);
			worker.RunWorkerCompleted += (sender, e) => {
				Error = e.Error;
				CompletedSuccessfully = e.Error == null;
				worker.Dispose ();
				completed (this);
			};
			worker.RunWorkerAsync ();
		}
	}
}
