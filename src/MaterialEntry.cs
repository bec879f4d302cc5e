/*
 * Serializable pairing of a Material with an enabled flag, so entries in a list can be switched
 * off one by one. New entries start enabled.
 */
using System;
using UnityEngine;

namespace ZenneDor.SceneOptimizer
{
	[Serializable]
	public class MaterialEntry
	{
		[SerializeField]
		private Material m_material;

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

		public Material Material
		{
			get
			{
				return m_material;
			}
			set
			{
				m_material = value;
			}
		}

		public MaterialEntry()
		{
		}

		/// <summary>
		/// Sets only the material and leaves m_enabled at true.
		/// </summary>
		public MaterialEntry(Material material)
		{
			m_material = material;
		}
	}
}
