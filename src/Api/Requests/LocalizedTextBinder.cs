using System.Collections.Generic;

using Magic.Gui.Unity.Controls;

namespace Api.Requests
{
    /// <summary>
    /// Binds a localization key to every control named "Text" below Canvas. Without a canvas or
    /// matching texts it returns false.
    /// </summary>
    public class LocalizedTextBinder
    {
        public Control Canvas;
        public string textKey;
        public Control TextOwner;

        /// <summary>
        /// Writes the localized text to every text control named "Text" below the canvas.
        /// </summary>
        /// <returns>True if at least one text control was updated.</returns>
        public bool ApplyText()
        {
            bool applied = false;
            if (Canvas != null)
            {
                List<Text> texts = Canvas.FindAll<Text>("Text");
                foreach (Text text in texts)
                {
                    text.A(Client.Localizer.C(textKey));
                    applied = true;
                }
            }
            return applied;
        }
    }
}
