/*
 * Keeps a set of small integer ids as bits of one 64-bit mask, so two sets compare with one
 * equality test.
 */
namespace KamiSolver
{
	public class IDList
	{
		public ulong storage;
		
		
		public void Add (IDList list)
		   {
			  storage = storage | list.storage;
		   }
		public void AddInt(int i)
		   {
		      ulong test = 0x1;
			  storage = storage | (test << i);
		   }
		
		public bool IsEqualTo(IDList list)
		   {
			  return storage == list.storage;
		   }

	}
}
