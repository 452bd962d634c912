/*
 * Asset holding idle-offset pairs per animator controller, loaded once on first access from
 * Resources.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

public class FakeIdleOffsetDatabase : ScriptableObject {
	
	static FakeIdleOffsetDatabase _instance;
	
	/// <summary>
	/// Values serialized under the old name "data" load into this list, while data now stores the
	/// controller as a string.
	/// </summary>
	[FormerlySerializedAs("data")]
	public List<FakeIdleOffset> oldData;

    public List<FakeIdleOffsetString> data;

    public static FakeIdleOffsetDatabase instance 
	{
		get 
		{
			// If the asset is not found this stays null, so the next access tries the load again.
			if (_instance == null)
            {
				 _instance = Resources.Load("FakeIdleOffsetDatabase") as FakeIdleOffsetDatabase;
			}
			return _instance;
		}
	}

	[System.Serializable]
	public class FakeIdleOffset 
	{
		public RuntimeAnimatorController controller;
		public float offset1 = 27f;
		public float offset2 = 34f;
	}

    [System.Serializable]
    public class FakeIdleOffsetString
    {
        public string controller;
        public float offset1 = 27f;
        public float offset2 = 34f;
    }
}
