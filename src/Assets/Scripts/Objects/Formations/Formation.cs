using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Objects.Formations
{
	/// <summary>
	/// Own-side positions of a formation for teams of one to four players.
	/// </summary>
	[Serializable]
	public class Formation
	{
		public int ID;
		public List<Vector3> Player1Positions = new List<Vector3>();
		public List<Vector3> Player2Positions = new List<Vector3>();
		public List<Vector3> Player3Positions = new List<Vector3>();
		public List<Vector3> Player4Positions = new List<Vector3>();
	}
}
