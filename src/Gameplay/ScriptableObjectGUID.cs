using System;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using Utils;

namespace Gameplay
{
	/// <summary>
	/// Base for configured assets that carry a persistent id; the lock state read by gameplay can
	/// be overridden per run without changing the stored lock.
	/// </summary>
	public abstract class ScriptableObjectGUID : SerializedScriptableObject
	{
		public string PersistentId;
		[NonSerialized]
		public ushort Index;

		/// <summary>
		/// Reports unlocked while TemporaryUnlocked is set, whatever _locked holds; the setter only
		/// writes _locked.
		/// </summary>
		public bool IsLocked
		{
			get
			{
				if (TemporaryUnlocked)
				{
					return false;
				}
				else
				{
					return _locked;
				}
			}
			set
			{
				_locked = value;
			}
		}

		private bool _locked;
		public bool IsLockedInDemo;
		
		//This can be used to unlock items for the current run, without unlocking them in the game
		[NonSerialized]
		internal bool TemporaryUnlocked;
	}
}
