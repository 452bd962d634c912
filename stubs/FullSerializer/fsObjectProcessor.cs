// Stand-in for the FullSerializer plug-in (FullSerializer.fsObjectProcessor): hooks that
// fsSerializer.AddProcessor registers, run before and after each value of the types they process.
using System;

namespace FullSerializer
{
	public abstract class fsObjectProcessor
	{
		public abstract bool CanProcess(Type type);

		public virtual void OnBeforeSerialize(Type storageType, object instance)
		{
		}

		public virtual void OnAfterSerialize(Type storageType, object instance, ref fsData data)
		{
		}

		public virtual void OnBeforeDeserialize(Type storageType, ref fsData data)
		{
		}

		public virtual void OnAfterDeserialize(Type storageType, object instance)
		{
		}
	}
}
