using System;
using System.Collections.Generic;

/// <summary>
/// The tutorial progress saved in PlayerInfo: the type and id of the event under way, and the ids of
/// the finished ones.
/// </summary>
[Serializable]
public struct TutorialInfo
{
	public int tutorialType;

	public string eventID;

	public List<string> finishedID;
}
