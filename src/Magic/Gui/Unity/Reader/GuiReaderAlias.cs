// Some states name GuiReader without importing Magic.Gui.Unity.Reader; it is the one reader.
global using GuiReader = Magic.Gui.Unity.Reader.GuiReader;
