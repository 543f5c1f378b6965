/*
 * Serializable pair of an object id and a count.
 */
using System;

 namespace Platforms.Persistency
 {
	[Serializable]
    public class EncounteredObjectData
 	{
        public string ObjectID;
        public int Count;
 	}
}
