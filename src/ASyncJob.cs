using System.Collections;
using System.Threading;
using UnityEngine;

/// <summary>
/// A job run on its own background thread. The work is ThreadFunction. When it ends,
/// EventJobFinished is raised on the main thread by Update, which the host coroutine started by
/// Start(host) calls each frame. An aborted job never reports.
/// </summary>
public abstract class ASyncJob
{
	public delegate void JobEvent();

	public event JobEvent EventJobFinished;

	private readonly object _lock = new object();
	private Thread _thread;
	private bool _isDone;
	private bool _isAborted;
	private bool _reported;
	private Coroutine _hostRoutine;
	private MonoBehaviour _host;

	public bool IsDone
	{
		get { lock (_lock) { return _isDone; } }
	}

	public bool IsAborted
	{
		get { lock (_lock) { return _isAborted; } }
	}

	/// <summary>
	/// Starts the thread. The finish is only reported through Update or WaitFor.
	/// </summary>
	public virtual void Start()
	{
		if (_thread != null)
			return;

		_thread = new Thread(Run);
		// A background thread never keeps the process alive, so an abandoned job can't block exit.
		_thread.IsBackground = true;
		_thread.Start();
	}

	/// <summary>
	/// Starts the thread and lets host poll it each frame, so the finish event fires by itself.
	/// </summary>
	public void Start(MonoBehaviour host)
	{
		Start();
		if (host != null)
		{
			_host = host;
			_hostRoutine = host.StartCoroutine(WaitFor());
		}
	}

	/// <summary>
	/// Stops the job from reporting. The thread cannot be killed safely, so it is left to finish
	/// on its own and its result is ignored.
	/// </summary>
	public virtual void Abort()
	{
		lock (_lock)
		{
			_isAborted = true;
		}

		if (_host != null && _hostRoutine != null)
		{
			_host.StopCoroutine(_hostRoutine);
		}
		_hostRoutine = null;
		_host = null;
	}

	/// <summary>
	/// Call from the main thread. Returns true once the job has finished, raising the finish
	/// event the first time.
	/// </summary>
	public virtual bool Update()
	{
		if (IsAborted)
			return true;

		if (!IsDone)
			return false;

		if (!_reported)
		{
			_reported = true;
			if (EventJobFinished != null)
				EventJobFinished();
		}
		return true;
	}

	public IEnumerator WaitFor()
	{
		while (!Update())
		{
			yield return null;
		}
	}

	protected abstract void ThreadFunction();

	private void Run()
	{
		try
		{
			ThreadFunction();
		}
		catch (System.Exception e)
		{
			Debug.LogError("ASyncJob failed: " + e);
		}

		lock (_lock)
		{
			_isDone = true;
		}
	}
}
