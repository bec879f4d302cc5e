/*
 * Serializable pairing of a Transform with an enabled flag, so entries in a list can be switched
 * off one by one. New entries start enabled.
 */
using System;
using UnityEngine;

namespace ZenneDor.SceneOptimizer
{
	[Serializable]
	public class TransformEntry
	{
		[SerializeField]
		private Transform m_transform;

		[SerializeField]
		private bool m_enabled = true;

		public bool Enabled
		{
			get
			{
				return m_enabled;
			}
			set
			{
				m_enabled = value;
			}
		}

		public Transform Transform
		{
			get
			{
				return m_transform;
			}
			set
			{
				m_transform = value;
			}
		}

		public TransformEntry()
		{
		}

		/// <summary>
		/// Sets only the transform and leaves m_enabled at true.
		/// </summary>
		public TransformEntry(Transform transform)
		{
			m_transform = transform;
		}
	}
}
