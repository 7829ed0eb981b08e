/*
 * Gives each derived asset type a static Instance, which is set to this object when Zenject calls
 * Initialize, after which the subclass's InitializeInternal hook runs.
 */
using System.Diagnostics.CodeAnalysis;
using UnityEngine;
using Zenject;

namespace Data
{
	[SuppressMessage("Microsoft.Design", "CA1006:DoNotNestGenericTypesInMemberSignatures")]
	public abstract class CustomScriptableObject<T> : ScriptableObject, IInitializable
		where T : CustomScriptableObject<T>
	{
		public static T Instance { get; private set; }

		public void Initialize()
		{
			Instance = (T)this;
			InitializeInternal();
		}

		protected virtual void InitializeInternal() { }
	}
}
