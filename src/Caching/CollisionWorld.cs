/*
 * Groups the bodies, shapes and joints of one world in internal lists, exposes them through
 * read-only views created once in the constructor, and switches all bodies on or off together.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using Signals;

namespace Caching
{
    public class CollisionWorld
    {
        private ReadOnlyCollection<Instrument> bodiesView;

        private ReadOnlyCollection<CollisionShape> shapesView;

        private ReadOnlyCollection<IRuleItem> jointsView;

        private int id;

        internal List<Instrument> Bodies = new List<Instrument>();

        internal List<CollisionShape> Shapes = new List<CollisionShape>();

        internal List<IRuleItem> Joints = new List<IRuleItem>();

        public CollisionWorld()
        {
            // The views wrap the live lists, so later additions and ClearAll show through them.
            this.jointsView = this.Joints.AsReadOnly();
            this.bodiesView = this.Bodies.AsReadOnly();
            this.shapesView = this.Shapes.AsReadOnly();
            // Interlocked keeps ids unique across threads; the first world gets 1.
            this.id = Interlocked.Increment(ref instanceCount);
        }

        public static ObjectPool<CollisionWorld> Pool = new ObjectPool<CollisionWorld>();

        private static int instanceCount = 0;

        public ReadOnlyCollection<Instrument> GetBodies()
        {
            return this.bodiesView;
        }

        public ReadOnlyCollection<CollisionShape> GetShapes()
        {
            return this.shapesView;
        }

        public ReadOnlyCollection<IRuleItem> GetJoints()
        {
            return this.jointsView;
        }

        /// <summary>
        /// Needs at least one body; on an empty list the indexer throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public bool IsFirstBodyActive()
        {
            return this.Bodies[0].IsActive();
        }

        public void SetActive(bool active)
        {
            foreach (Instrument body in this.Bodies)
            {
                body.SetEnabled(active);
                // Bodies that still report inactive after enabling have their inactive timer reset
                // to zero.
                if (active && !body.IsActive())
                {
                    body.InactiveTime = 0d;
                }
            }
        }

        internal void ClearAll()
        {
            this.Shapes.Clear();
            this.Bodies.Clear();
            this.Joints.Clear();
        }
    }
}
