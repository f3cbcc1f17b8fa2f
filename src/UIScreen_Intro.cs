using UnityEngine;

/// <summary>
/// Title backdrop shown behind the start menu; the start menu takes it down when a game starts.
/// </summary>
public class UIScreen_Intro : UIScreen
{
}
