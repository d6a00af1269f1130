/*
 * Groups a pair of instruments into one rule made of a PairLink, a SpreadRule and, when levels are
 * given, two LegRule objects: one in Lower mode and one in Upper mode. Constructors either read
 * each instrument's History or take explicit series. Apply registers the parts with the engine
 * held by the base Rule. Revert unregisters them in the same order, skipping legs that were never
 * built.
 */
using Signals;
using Caching;

namespace Signals
{
    public class CompositeRule: Rule
    {
        private SpreadRule spread;
        /// <summary>
        /// first and second stay null under the constructors without levels, which Apply and Revert
        /// check for.
        /// </summary>
        private LegRule first;
        private PairLink pairLink;
        private LegRule second;

        public CompositeRule(Engine engine, Instrument firstInstrument, Instrument secondInstrument): base(engine) 
        {
            this.pairLink = new PairLink(firstInstrument, secondInstrument);
            this.spread = new SpreadRule(firstInstrument, secondInstrument, firstInstrument.History, secondInstrument.History);
        }

        /// <summary>
        /// Builds a lower leg at lowerLevel and an upper leg at upperLevel, both on each
        /// instrument's own history.
        /// </summary>
        public CompositeRule(Engine engine, Instrument firstInstrument, Instrument secondInstrument, double lowerLevel, double upperLevel): base(engine)
        {
            this.pairLink = new PairLink(firstInstrument, secondInstrument);
            this.spread = new SpreadRule(firstInstrument, secondInstrument, firstInstrument.History, secondInstrument.History);
            this.first = new LegRule(firstInstrument, secondInstrument, firstInstrument.History, secondInstrument.History);
            this.first.SetMode(LegRule.LegMode.Lower);
            this.first.SetLevel(lowerLevel);
            this.second = new LegRule(firstInstrument, secondInstrument, firstInstrument.History, secondInstrument.History);
            this.second.SetMode(LegRule.LegMode.Upper);
            this.second.SetLevel(upperLevel);
        }
        /// <summary>
        /// Like the first constructor, but the spread reads the given series instead of History; no
        /// legs are built.
        /// </summary>
        public CompositeRule(Engine engine, Instrument firstInstrument, Instrument secondInstrument, Series firstSeries, Series secondSeries): base(engine)
        {
            this.pairLink = new PairLink(firstInstrument, secondInstrument);
            this.spread = new SpreadRule(firstInstrument, secondInstrument, firstSeries, secondSeries);
        }
        /// <summary>
        /// Spread and both legs read firstSeries and secondSeries; the lower leg goes to first, the
        /// upper leg to second.
        /// </summary>
        public CompositeRule(Engine engine, Instrument firstInstrument, Instrument secondInstrument, Series firstSeries, Series secondSeries, double lowerLevel, double upperLevel): base(engine)
        {
            this.pairLink = new PairLink(firstInstrument, secondInstrument);
            this.spread = new SpreadRule(firstInstrument, secondInstrument, firstSeries, secondSeries);
            this.first = new LegRule(firstInstrument, secondInstrument, firstSeries, secondSeries);
            this.first.SetMode(LegRule.LegMode.Lower);
            this.first.SetLevel(lowerLevel);
            this.second = new LegRule(firstInstrument, secondInstrument, firstSeries, secondSeries);
            this.second.SetMode(LegRule.LegMode.Upper);
            this.second.SetLevel(upperLevel);
        }
        /// <summary>
        /// Hides the inherited GetContext: it returns the upper leg, or null when built without
        /// levels, while base.GetContext() still gives the engine.
        /// </summary>
        public LegRule GetContext()
        {
            return this.second;
        }

        public LegRule GetFirst()
        {
            return this.first;
        }

        public PairLink GetPairLink()
        {
            return this.pairLink;
        }

        public SpreadRule GetSpread()
        {
            return this.spread;
        }
        /// <summary>
        /// Calls base.GetContext() because GetContext() on this class returns the upper leg, not
        /// the engine.
        /// </summary>
        public override void Apply()
        {
            // pairLink and spread exist after every constructor, so only the legs need a null
            // check.
            if (this.second != null)
            {
                base.GetContext().Register((IRuleItem)this.second);
            }
            if (this.first != null)
            {
                base.GetContext().Register((IRuleItem)this.first);
            }
            base.GetContext().Register((IRuleItem)this.pairLink);
            base.GetContext().Register((IRuleItem)this.spread);
        }

        /// <summary>
        /// Undoes Apply in the same order and with the same null checks.
        /// </summary>
        public override void Revert()
        {
            if (this.second != null)
            {
                base.GetContext().Unregister((IRuleItem)this.second);
            }
            if (this.first != null)
            {
                base.GetContext().Unregister((IRuleItem)this.first);
            }
            base.GetContext().Unregister((IRuleItem)this.pairLink);
            base.GetContext().Unregister((IRuleItem)this.spread);
        }
    }
}
