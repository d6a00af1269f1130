using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

/// <summary>
/// Debug overlay with a top menu canvas, a functions canvas and a content canvas. Buttons come from
/// the layout and are handed out in order, so labels can only be added while unused buttons remain.
/// </summary>
public class StateDebugMenuImpl : StateDebugMenu
{

    // Sub canvas
    public Canvas CanvasContent;
    public Canvas CanvasFunctions;
    public Canvas CanvasMenu;

    protected List<Magic.Gui.Unity.Controls.Button> FunctionButtons;
    protected List<Magic.Gui.Unity.Controls.Button> ButtonCache;
    protected List<Magic.Gui.Unity.Controls.Button> MenuButtons;

    #region State-methods

    public override void OnNodeAdded(ControlNode node)
    {
        base.OnNodeAdded(node);

        // The console child closing makes the content canvas visible and modal again.
        if (node is StateConsole)
        {
            SetContentVisible();
        }
    }

    public override void OnEnter()
    {
        base.OnEnter();
        // The layout must be loaded before the canvases and buttons below are read from it.
        A(GuiReader.A(this, "StateDebugMenu") as Client.GuiLayout);

        CanvasMenu.Visible = true;
        CanvasContent.Visible = false;
        CanvasFunctions.Visible = false;

        // The lists hold the buttons still free for labelling. The Add methods take entries from
        // the front and remove them, so each layout button is assigned at most once per enter.
        MenuButtons = CanvasMenu.GetAllControlsByType<Button>().ToList();
        FunctionButtons = CanvasFunctions.GetAllControlsByType<Button>().ToList();

        // All layout buttons start hidden and only become visible once a label is assigned to
        // them.
        foreach (var btn in MenuButtons)
        {
            btn.Visible = false;
        }

        foreach (Button btn in FunctionButtons)
        {
            btn.Visible = false;
        }

        // Takes the first two free menu buttons, so these two are always the first menu entries.
        AddMenuButton("Console", OnConsoleClicked);
        AddMenuButton("Functions", OnFunctionsClicked);
    }

    public override void SetContentVisible(bool visible = true)
    {
        base.SetContentVisible(visible);

        CanvasContent.Visible = visible;
        // Modality follows the content canvas, so closing the content also releases input.
        IsModal = visible;
    }

    #endregion

    #region Additional gui-related methods

    /// <summary>
    /// Renames a button in the functions list and assigns a new function to it
    /// </summary>
    /// <param Name='label'>
    /// A string with the new label for the button
    /// </param>
    /// <param Name='action'>
    /// An action delegate
    /// </param>
    /// <param Name='id'>
    /// An optional string that is passed on to the button
    /// </param>
    public void AddFunctionButton(string label, Action<Magic.Gui.Unity.Controls.Button> action, string id = "")
    {
        // If more functions are added than the layout has buttons, the extra ones are silently
        // ignored.
        if (FunctionButtons.Count > 0)
        {
            Magic.Gui.Unity.Controls.Button c = FunctionButtons[0];
            c.Visible = true;
            c.A(label);
            c.OnAction = action;

            if (!string.IsNullOrEmpty(id))
            {
                c.a(id);
            }

            // The button stays in the canvas after removal, so FindFunctionButton can still find
            // it by id.
            FunctionButtons.RemoveAt(0);
        }
    }

    /// <summary>
    /// Gets a button from the functions list by its id
    /// </summary>
    /// <param Name='id'>
    /// A string with the unique id of the button
    /// </param>
    public Magic.Gui.Unity.Controls.Button FindFunctionButton(string id)
    {
        Magic.Gui.Unity.Controls.Button btn = CanvasFunctions.GetControlById<Magic.Gui.Unity.Controls.Button>(id);
        if (btn != null)
        {
            return btn;
        }
        return null;
    }

    /// <summary>
    /// Renames a button in the menu list and assigns a new function to it
    /// </summary>
    /// <param Name='label'>
    /// A string with the new label for the button
    /// </param>
    /// <param Name='action'>
    /// An action delegate
    /// </param>
    public void AddMenuButton(string label, Action<Magic.Gui.Unity.Controls.Button> action)
    {
        if (MenuButtons.Count > 0)
        {
            Magic.Gui.Unity.Controls.Button c = MenuButtons[0];
            c.Visible = true;
            c.A(label);
            c.OnAction = action;
            MenuButtons.RemoveAt(0);
        }
    }

    #endregion

    #region Button-functions

    private void OpenConsole()
    {
        StateConsoleBase console = State.ar<StateConsoleBase>();
        // Nothing happens if no console state exists or it is already shown, which keeps repeated
        // clicks from adding it twice.
        if(console == null)
        {
            return;
        }

        if(console.au())
        {
            return;
        }

        CanvasContent.Visible = false;
        d(console);
    }

    private void ShowFunctions()
    {
        CanvasFunctions.Visible = true;
        CanvasMenu.Visible = false;
    }

    #endregion

    /// <summary>
    /// Overriden Method to navigate through submenu canvasses
    /// </summary>
    public override void OnBack()
    {
        // Back first closes open children, then leaves the functions canvas for the menu, and only
        // then leaves the debug menu.
        if (ChildList.Count > 0)
        {
            foreach (ControlNode current in ChildList)
            {
                e(current);
            }
        }
        else if (CanvasFunctions.Visible)
        {
            CanvasFunctions.Visible = false;
            CanvasMenu.Visible = true;
        }
        else
        {
            base.OnBack();
        }
    }

    private void OnConsoleClicked(Magic.Gui.Unity.Controls.Button button)
    {
        OpenConsole();
    }

    private void OnFunctionsClicked(Magic.Gui.Unity.Controls.Button button)
    {
        ShowFunctions();
    }
}
