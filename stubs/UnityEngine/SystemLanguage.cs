// Stand-in for the Unity engine: the languages a device can report (Unity's numbers; "Hugarian" is Unity's spelling).
namespace UnityEngine
{
	public enum SystemLanguage
	{
		Czech = 7,
		English = 10,
		French = 14,
		German = 15,
		Hugarian = 18,
		Italian = 21,
		Norwegian = 26,
		Polish = 27,
		Romanian = 29,
		Russian = 30,
		SerboCroatian = 31,
		Slovak = 32,
		Slovenian = 33,
		Spanish = 34,
		Swedish = 35
	}
}
