/*
 * Holds one shared MainForm reference for code that has no direct access to the form. The
 * reference is stored with SetMainForm and read back with GetMainForm, which returns null until it
 * has been set.
 */
using AllaVia.UI;

namespace AllaVia.Singleton
{
    public class UIMainForm
    {
        private UIMainForm() { }

        public void SetMainForm(MainForm form)
        {
            this.form = form;
        }

        public MainForm GetMainForm()
        {
            return form;
        }

        public static UIMainForm GetSingleton()
        {
            return _singleton;
        }

        private MainForm form;

        /// <summary>
        /// Created once when the type is initialized; the private constructor prevents other
        /// instances.
        /// </summary>
        private static readonly UIMainForm _singleton = new UIMainForm();
    }
}
