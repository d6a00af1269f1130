/*
 * An empty state type with only a parameterless constructor.
 */
using Magic.Gui.Unity.Controls;

using Ghosts;

using Client;
using BuildConfiguration;


public class StateGameOptions : State
{


    public StateGameOptions()
	{
	}



}
