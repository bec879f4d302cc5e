/*
 * Holds serializable snapping options. Public properties read and write private serialized fields.
 * The numeric setters clamp to a minimum, while the boolean and mode setters store the value
 * unchanged.
 */
using UnityEngine;

namespace ZenneDor.SceneOptimizer
{
	/// <summary>
	/// Marking the class serializable lets Unity save it as part of another serialized object.
	/// </summary>
	[System.Serializable]
	public class Settings
	{
		/// <summary>
		/// Negative assignments are stored as 0, for example -3 becomes 0.
		/// </summary>
		public float OffsetCheck { get { return m_offsetCheck; } set { m_offsetCheck = Mathf.Max (value, 0f); } }

		/// <summary>
		/// The lower bound is 5, so assigning 2 stores 5.
		/// </summary>
		public float DistanceCheck { get { return m_distanceCheck; } set { m_distanceCheck = Mathf.Max (value, 5.0f); } }

		/// <summary>
		/// Clamped to at least 0.001, so the stored amount always stays above zero.
		/// </summary>
		public float RaiseAndLowerAmount { get { return m_raiseAndLowerAmount; } set { m_raiseAndLowerAmount = Mathf.Max (value, 0.001f); } }

		public bool SnapToGround { get { return m_snapToGround; } set { m_snapToGround = value; } }

		public bool AlignToGround { get { return m_alignToGround; } set { m_alignToGround = value; } }

		public bool MoveUp { get { return m_moveUp; } set { m_moveUp = value; } }

		public bool MoveDown { get { return m_moveDown; } set { m_moveDown = value; } }

		public Constants.SnapMode SnapMode { get { return m_snapMode; } set { m_snapMode = value; } }

		[SerializeField] private float m_offsetCheck = 100f;
		[SerializeField] private float m_distanceCheck = 250f;
		[SerializeField] private float m_raiseAndLowerAmount = 0.05f;

		[SerializeField] private bool m_snapToGround = true;
		[SerializeField] private bool m_alignToGround;

		[SerializeField] private bool m_moveUp;
		[SerializeField] private bool m_moveDown;

		/// <summary>
		/// Terrain is the default mode.
		/// </summary>
		[SerializeField] private Constants.SnapMode m_snapMode = Constants.SnapMode.Terrain;
	}
}
