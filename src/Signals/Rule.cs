/*
 * Base for rules bound to one Engine, which a private setter assigns once in the constructor;
 * subclasses implement Apply and Revert.
 */
using Signals;

namespace Signals
{
    public abstract class Rule
    {
        private Engine context;
        public Rule(Engine engine)
        {
            this.SetContext(engine);
        }
        public Engine GetContext()
        {
            return this.context;
        }

        private void SetContext(Engine engine)
        {
            this.context = engine;
        }

        public abstract void Apply();
        public abstract void Revert();
    }

}
