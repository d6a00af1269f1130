/*
 * Shows a modal country picker built from one template button. Activate loads the layout, hooks
 * the layout-change refresh and the close button, creates the scroller only when CanvasScroll
 * exists, and clones the template for every further entry of Countries. A click turns the button
 * id back into a list index for StateMenuRegister.SelectCountry and then calls b().
 */
using System;
using System.Collections.Generic;
using i;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

public class StateMenuSelCountry : State
{
    public Button ButtonClose;
    public Button ButtonCountry;
    public Canvas CanvasContent;
    public Canvas CanvasScroll;
    public List<KeyValuePair<string, string>> Countries;

    private CanvasScroller _scroller;

    public override void Deactivate()
    {
        ar<MenuBarManager>().UnregisterState(this);
        base.A();
    }

    public override void Activate()
    {
        IsModal = true;

        A(GuiReader.A(this, "StateMenuSelCountry", null));
        RootControl.LayoutChanged = RefreshScroller;

        ar<MenuBarManager>().RegisterState(this);

        if (CanvasScroll != null)
        {
            _scroller = new CanvasScroller(CanvasScroll, AppServices.iB.aYJ);
        }

        ButtonClose.OnAction = OnCloseClicked;

        CreateCountryButtons();
    }

    public override void UpdateOrdered()
    {
        base.UpdateOrdered();

        if (_scroller != null && CanvasContent != null && CanvasContent.Visible && !IsDisabledByModalState)
        {
            _scroller.Update();
        }
    }

    private void RefreshScroller()
    {
        if (_scroller != null)
        {
            _scroller.Refresh();
        }
    }

    /// <summary>
    /// The index passed on is the position in Countries, so "Button12" gives 12, not the pair's
    /// Key.
    /// </summary>
    private void OnCountryClicked(object o)
    {
        // get the number from the buttonname i.e. 'Button123'
        ar<StateMenuRegister>().SelectCountry(Convert.ToInt32(((Button) o).Id.Replace("Button", string.Empty)));

        // return to previous state
        b();
    }

    private void CreateCountryButtons()
    {
        ButtonCountry.OnAction = OnCountryClicked;

        float offset_x = 1f, offset_y = 1f;
        float? position_y = ButtonCountry.Q();

        // Starts at 1 because the template itself becomes entry 0 after the loop, so Countries
        // must hold at least one entry. Odd indices sit to the right of the template column, even
        // ones open a new row at the template's x. Example: 1 goes right of the template, 2 below
        // it, 3 right of 2.
        for (int i = 1; i < Countries.Count; i++)
        {
            Button btn = ButtonCountry.Clone(false) as Button;
            if (btn != null)
            {
                btn.a("Button" + i); // used to get country code in OnCountryClicked()
                btn.A(Countries[i].Value);

                if (i % 2 != 0)
                {
                    btn.b(ButtonCountry.L() + ButtonCountry.r() + offset_x);
                }
                else
                {
                    position_y = position_y + ButtonCountry.J() + offset_y;
                }

                btn.c(position_y);
                ButtonCountry.ControlParent.AddChild(btn);
            }
        }

        // adjust first country button to the rest
        ButtonCountry.a("Button" + 0);
        ButtonCountry.A(Countries[0].Value);
    }

    private void OnCloseClicked(Button o)
    {
        b();
    }
}
