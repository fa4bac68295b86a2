using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MainApp.Jobs;
using MainApp.Library;
using RocketApp.Attributes;

namespace MainApp.Services
{
	/// <summary>
	/// The queue of work that the screens choose; Run works through it one job at a time. A job
	/// leaves the queue when it succeeds; a failure stops the run and leaves it queued.
	/// </summary>
	[Singleton]
	public class JobsService : IEnumerable<Job>
	{
		private readonly List<Job> _jobs = new List<Job> ();
		private int _jobsInRun;
		private int _jobsDone;

		public event Action<Job> JobStarted;
		public event Action<Job> JobCompleted;

		/// <summary>
		/// The fraction of the current run's jobs that are done, from 0 to 1.
		/// </summary>
		public float Progress { get { return _jobsInRun == 0 ? 0 : (float)_jobsDone / _jobsInRun; } }

		public bool WorkWasPerformed { get; private set; }

		public void Add (Job job)
		{
			_jobs.Add (job);
		}

		public void Insert (Job job, int index)
		{
			_jobs.Insert (index, job);
		}

		public void Remove (Job job)
		{
			_jobs.Remove (job);
		}

		public bool Contains (Job job)
		{
			return _jobs.Contains (job);
		}

		public void Run ()
		{
			_jobsInRun = _jobs.Count;
			_jobsDone = 0;
			RunNext ();
		}

		private void RunNext ()
		{
			var job = _jobs.FirstOrDefault ();
			if (job != null) {
				JobStarted?.Invoke (job);
				job.Start (OnJobCompleted);
			}
		}

		private void OnJobCompleted (Job job)
		{
			if (job.CompletedSuccessfully) {
				_jobs.Remove (job);
				_jobsDone++;
				WorkWasPerformed = true;
			} else {
				GlobalState.ErrorDescription = job.Error.Message;
			}
			JobCompleted?.Invoke (job);
			if (job.CompletedSuccessfully)
				RunNext ();
		}

		public IEnumerator<Job> GetEnumerator ()
		{
			return _jobs.GetEnumerator ();
		}

		IEnumerator IEnumerable.GetEnumerator ()
		{
			return GetEnumerator ();
		}
	}
}
