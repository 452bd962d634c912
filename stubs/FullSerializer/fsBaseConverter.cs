// Stand-in for the FullSerializer plug-in (FullSerializer.fsBaseConverter): a user converter that
// fsSerializer.AddConverter registers; it takes over the types it says it can process.
using System;

namespace FullSerializer
{
	public abstract class fsBaseConverter
	{
		// Set by fsSerializer.AddConverter, so a converter can hand nested values back to it.
		public fsSerializer Serializer;

		public abstract bool CanProcess(Type type);

		public abstract fsResult TrySerialize(object instance, out fsData serialized, Type storageType);

		public abstract fsResult TryDeserialize(fsData data, ref object instance, Type storageType);

		// The instance that TryDeserialize fills when the caller supplied none.
		public virtual object CreateInstance(fsData data, Type storageType)
		{
			return fsSerializer.CreateDefaultInstance(storageType);
		}
	}
}
