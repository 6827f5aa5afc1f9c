// DALTETEC pair of values (First, Second).
namespace DALTETEC.Core
{
	public class Tuple<T1, T2>
	{
		public T1 First;
		public T2 Second;

		public Tuple(T1 first, T2 second)
		{
			First = first;
			Second = second;
		}
	}

	public struct DALTETECTuple<T1, T2>
	{
		public T1 First;
		public T2 Second;

		public DALTETECTuple(T1 first, T2 second)
		{
			First = first;
			Second = second;
		}
	}
}
