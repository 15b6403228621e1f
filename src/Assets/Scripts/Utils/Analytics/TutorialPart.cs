namespace Assets.Scripts.Utils.Analytics
{
	/// <summary>
	/// Tutorial analytics steps, declared in the order a player reaches them. The numeric value
	/// follows declaration order, so inserting or reordering members renumbers every step after it.
	/// </summary>
	public enum TutorialPart
	{
		_1_1_match1Start,		// start 1st match
		_1_2_pressedRight,
		_1_3_pressedLeft,
		_1_4_pressedUp,
		_1_5_pressedKick,
		_1_6_match1Won,			// end 1st match
		_2_1_match2Start,		// start 2nd match
		_2_2_match2Won,			// end 2nd match - win
		_2_3_match2Continue,	// end 2nd match - continue
		_3_1_chest1Start,		// start 1st chest
		_3_2_chest1End,			// end 1st chest
		_4_1_playerUpgStart,	// start player upgrade
		_4_2_playerUpgEnd,		// end player upgrade
		_5_1_match3Start,		// start 3rd match
		_5_2_match3Won,			// end 3rd match - win
		_5_3_match3Continue,	// end 3rd match - continue
		_6_1_chest2Start,		// start chest2
		_6_2_chest2End,			// end chest2
		_7_1_nameDialogOpened,  // open name dialog
		_7_2_submittedName,     // 7.2 Insert user name and submit
		_7_3_nameValid,   		// 7.3 Entered valid name
		_7_4_nameAvailable,    	// 7.4 Name is available
		_7b_nameDialogSkipped,	// 7b Skip entering name
		/// <summary>
		/// Entries from here on are not numbered steps of the tutorial sequence.
		/// </summary>
		Skip,
		TutCrashedAlbum,	// Crash catcher for album
		TutCrashedChest		// Crash catcher for chest
	}
}
