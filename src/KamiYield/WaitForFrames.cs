using System.Collections;

namespace KamiYield
{
	/// <summary>
	/// Yielded from a coroutine, waits the given number of frames before it goes on.
	/// </summary>
	public class WaitForFrames : IEnumerator
	{
		private readonly int _frames;
		private int _framesLeft;

		public WaitForFrames(int frames)
		{
			_frames = frames;
			_framesLeft = frames;
		}

		public object Current
		{
			get { return null; }
		}

		public bool MoveNext()
		{
			return _framesLeft-- > 0;
		}

		public void Reset()
		{
			_framesLeft = _frames;
		}
	}
}
