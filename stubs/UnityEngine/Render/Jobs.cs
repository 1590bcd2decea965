// Stand-in for Unity's native collections and job system: arrays over managed memory, parallel-for jobs run when scheduled.
using System;

namespace Unity.Collections
{
	/// <summary>
	/// Scheduling runs every index at once on the calling thread, so Complete has nothing to wait
	/// for.
	/// </summary>
	public enum Allocator { Invalid, None, Temp, TempJob, Persistent }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class ReadOnlyAttribute : Attribute { }

	public struct NativeArray<T> : IDisposable where T : struct
	{
		T[] m_Buffer;
		public NativeArray(T[] array, Allocator allocator) { m_Buffer = (T[])array.Clone(); }
		public int Length => m_Buffer.Length;
		public bool IsCreated => m_Buffer != null;
		public T this[int index] { get => m_Buffer[index]; set => m_Buffer[index] = value; }
		public T[] ToArray() => (T[])m_Buffer.Clone();
		public void Dispose() => m_Buffer = null;
	}
}

namespace Unity.Jobs
{
	public interface IJobParallelFor
	{
		void Execute(int index);
	}

	public struct JobHandle
	{
		public void Complete() { }
	}

	public static class IJobParallelForExtensions
	{
		public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default) where T : struct, IJobParallelFor
		{
			for (int i = 0; i < arrayLength; i++) jobData.Execute(i);
			return default;
		}
	}
}
