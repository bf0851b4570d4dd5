using System.Collections.Generic;

namespace CSharpCChessEngine
{

	/**
	 * object pool for int[128].
	 * 
	 * Note : not thread safe. 
	 */
	public class IntsPool
	{
		private List<int[]> pool;
		
		public IntsPool()
		{
			pool = new List<int[]>();
		}

		/// <summary>
		/// Arrays are zeroed on return, so obtain() always hands out zeroed memory.
		/// </summary>
		public void free(int[] arr)
		{
			int len = arr.Length;
			for(int i = 0 ; i < len ; i ++) {
				arr[i] = 0;
			}
			pool.Add(arr);
		}

		/* mem set to zero */
		public int[] obtain()
		{
			if (pool.Count > 0)
			{
				int[] reuse = pool[pool.Count-1];
				pool.RemoveAt(pool.Count-1);
				return reuse;
			}
			return newObject();
		}

		private int[] newObject()
		{
			return new int[128];
		}

	} /* end of class */
}
