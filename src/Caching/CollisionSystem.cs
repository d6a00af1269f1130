/*
 * Defines the contract that collision detectors implement, plus the shared narrow-phase step they
 * call on candidate pairs. ProcessPair runs CollisionDetector on two bodies and expands compound
 * JCapsule shapes into the sub-shapes that lie near the other body. For each contact it asks the
 * test handler, computes one contact point per body with FindSupportPoints, and passes the result
 * to the resolved handler. Three multicast handlers, registered through synchronized add and
 * remove methods, let callers veto pairs before and after detection and receive contacts. The
 * sliding and continuous flags change which normal is reported for face sub-shapes.
 */
using System.Runtime.CompilerServices;
using CollisionEvents;
using Signals;

namespace Caching
{
    /// <summary>
    /// Wird durch Collision-Detection-Klassen implementiert und von Collision-Resolution-Klassen
    /// verwendet.
    /// </summary>
    public abstract class CollisionSystem
    {
        /// <summary>
        /// Carries two bodies from the queuing loop to a worker task; instances come from the
        /// shared static Pool and are given back after use.
        /// </summary>
        protected class CollisionPair
        {
            public static ObjectPool<CollisionSystem.CollisionPair> Pool = new ObjectPool<CollisionSystem.CollisionPair>();

            public Instrument First;

            public Instrument Second;
        }

        public bool Active;

        /// <summary>
        /// Consulted by ShouldCollide before narrow-phase detection; a false result drops the pair.
        /// </summary>
        private CollidedHandler collidedHandler;

        /// <summary>
        /// Consulted by TryFilterPair after a contact is found; through its ref parameters it can
        /// change the point and normal that FindSupportPoints then uses.
        /// </summary>
        private CollisionTestHandler testHandler;

        /// <summary>
        /// Receives each accepted contact from RaiseResolved.
        /// </summary>
        private ResolvedHandler resolvedHandler;

        public abstract bool TryRemoveBody(Instrument body);

        public abstract void AddBody(Instrument body);

        public abstract bool TryCastRay(Series rayOrigin, Series rayDelta, RayFilter filter, out Instrument body, out Series normal, out double fraction, bool precise);

        public abstract bool TrySweepBody(Instrument body, Series rayOrigin, Series rayDelta, out Series normal, out double fraction, bool precise);

        public abstract void DetectCollisions(bool multiThreaded);

        /// <summary>
        /// When set, mixed compound-simple contacts and ray hits against JPlaneFaceVertices
        /// sub-shapes report the face normal instead of the detector's normal.
        /// </summary>
        internal bool slidingEnabled = true;

        /// <summary>
        /// Same rule for JCapsuleFaceVertices sub-shapes; it is checked only when the plane rule
        /// did not apply.
        /// </summary>
        internal bool continuousEnabled = true;

        /// <summary>
        /// Makes sure the shared physics state is initialized before any detector is used.
        /// </summary>
        public CollisionSystem()
        {
            Physics2.EnsureInitialized();
        }

        /// <summary>
        /// Synchronized locks on this instance, so concurrent add and remove calls cannot lose each
        /// other's delegate combination.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddCollidedHandler(CollidedHandler handler)
        {
            this.collidedHandler += handler;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveCollidedHandler(CollidedHandler handler)
        {
            this.collidedHandler -= handler;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddTestHandler(CollisionTestHandler handler)
        {
            this.testHandler += handler;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveTestHandler(CollisionTestHandler handler)
        {
            this.testHandler -= handler;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddResolvedHandler(ResolvedHandler handler)
        {
            this.resolvedHandler += handler;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void RemoveResolvedHandler(ResolvedHandler handler)
        {
            this.resolvedHandler -= handler;
        }

        public bool GetContinuousEnabled()
        {
            return this.continuousEnabled;
        }

        public void SetContinuousEnabled(bool enabled)
        {
            this.continuousEnabled = enabled;
        }

        public bool GetSlidingEnabled()
        {
            return this.slidingEnabled;
        }

        public void SetSlidingEnabled(bool enabled)
        {
            this.slidingEnabled = enabled;
        }

        /// <summary>
        /// Handles three cases, depending on whether each shape is a compound JCapsule. With
        /// neither, one detector call is made. With both, every near sub-shape of one is tested
        /// against every near sub-shape of the other. With one, each near sub-shape is tested
        /// against the whole other shape. A single pair may therefore raise several resolved
        /// events.
        /// </summary>
        public void ProcessPair(Instrument first, Instrument second)
        {
            bool firstIsMulti = first.GetShape() is JCapsule;
            bool secondIsMulti = second.GetShape() is JCapsule;
            Series point;
            Series normal;
            double penetration;
            if (!firstIsMulti && !secondIsMulti)
            {
                // Short-circuit: the test handler runs only when the detector reports contact, and
                // support points are computed only if the handler accepts.
                if (CollisionDetector.Detect((JShape)first.GetShape(), (JShape)second.GetShape(), ref first.Orientation, ref second.Orientation, ref first.Position, ref second.Position, out point, out normal, out penetration) && this.TryFilterPair(first, second, ref point, ref normal, penetration))
                {
                    Series point1;
                    Series point2;
                    this.FindSupportPoints(first, second, first.GetShape(), second.GetShape(), ref point, ref normal, out point1, out point2);
                    this.RaiseResolved(first, second, ref point1, ref point2, ref normal, penetration);
                }
                return;
            }
            if (firstIsMulti && secondIsMulti)
            {
                // A pooled array of 8 corners is reused for both bodies' bounds; it and both
                // working clones must be given back on every exit path.
                Series[] corners = BoundingBox.CornerPool.GetNew();
                JCapsule firstShape = first.GetShape() as JCapsule;
                JCapsule secondShape = second.GetShape() as JCapsule;
                firstShape = firstShape.RequestWorkingClone();
                secondShape = secondShape.RequestWorkingClone();
                // The second body's world box corners are moved into the first body's local frame
                // and re-boxed, so Prepare can pick the first shape's sub-shapes that may touch
                // it; the new box encloses the rotated original.
                second.GetBounds().GetCorners(corners);
                for (int i = 0; i < 8; i++)
                {
                    Series.Subtract(ref corners[i], ref first.Position, out corners[i]);
                    Series.Transform(ref corners[i], ref first.InverseOrientation, out corners[i]);
                }
                BoundingBox box = BoundingBox.FromPoints(corners);
                int firstCount = firstShape.Prepare(ref box);
                first.GetBounds().GetCorners(corners);
                for (int i = 0; i < 8; i++)
                {
                    Series.Subtract(ref corners[i], ref second.Position, out corners[i]);
                    Series.Transform(ref corners[i], ref second.InverseOrientation, out corners[i]);
                }
                box = BoundingBox.FromPoints(corners);
                int secondCount = secondShape.Prepare(ref box);
                // If either side has no candidate sub-shapes there is nothing to test, so the
                // resources are released and the method returns.
                if (firstCount == 0 || secondCount == 0)
                {
                    BoundingBox.CornerPool.GiveBack(corners);
                    firstShape.ReturnWorkingClone();
                    secondShape.ReturnWorkingClone();
                    return;
                }
                // Nested loop: with 3 near sub-shapes on first and 2 on second, 6 detector calls
                // are made, each after SetCurrentShape selects the active sub-shape.
                for (int i = 0; i < firstCount; i++)
                {
                    firstShape.SetCurrentShape(i);
                    for (int j = 0; j < secondCount; j++)
                    {
                        secondShape.SetCurrentShape(j);
                        if (CollisionDetector.Detect((JShape)firstShape, (JShape)secondShape, ref first.Orientation, ref second.Orientation, ref first.Position, ref second.Position, out point, out normal, out penetration) && this.TryFilterPair(first, second, ref point, ref normal, penetration))
                        {
                            Series point1;
                            Series point2;
                            this.FindSupportPoints(first, second, (JInjectivVertices)firstShape, (JInjectivVertices)secondShape, ref point, ref normal, out point1, out point2);
                            this.RaiseResolved(first, second, ref point1, ref point2, ref normal, penetration);
                        }
                    }
                }
                BoundingBox.CornerPool.GiveBack(corners);
                firstShape.ReturnWorkingClone();
                secondShape.ReturnWorkingClone();
                return;
            }
            Instrument multiBody;
            Instrument otherBody;
            // Puts the compound body first in the mixed case, so the handlers receive multiBody
            // first regardless of the argument order.
            if (second.GetShape() is JCapsule)
            {
                multiBody = second;
                otherBody = first;
            }
            else
            {
                otherBody = second;
                multiBody = first;
            }
            JCapsule multiShape = multiBody.GetShape() as JCapsule;
            multiShape = multiShape.RequestWorkingClone();
            Series[] otherCorners = BoundingBox.CornerPool.GetNew();
            otherBody.GetBounds().GetCorners(otherCorners);
            for (int i = 0; i < 8; i++)
            {
                Series.Subtract(ref otherCorners[i], ref multiBody.Position, out otherCorners[i]);
                Series.Transform(ref otherCorners[i], ref multiBody.InverseOrientation, out otherCorners[i]);
            }
            BoundingBox otherBox = BoundingBox.FromPoints(otherCorners);
            int count = multiShape.Prepare(ref otherBox);
            if (count == 0)
            {
                BoundingBox.CornerPool.GiveBack(otherCorners);
                multiShape.ReturnWorkingClone();
                return;
            }
            for (int i = 0; i < count; i++)
            {
                multiShape.SetCurrentShape(i);
                if (CollisionDetector.Detect((JShape)multiShape, (JShape)otherBody.GetShape(), ref multiBody.Orientation, ref otherBody.Orientation, ref multiBody.Position, ref otherBody.Position, out point, out normal, out penetration) && this.TryFilterPair(multiBody, otherBody, ref point, ref normal, penetration))
                {
                    Series point1;
                    Series point2;
                    this.FindSupportPoints(multiBody, otherBody, (JInjectivVertices)multiShape, otherBody.GetShape(), ref point, ref normal, out point1, out point2);
                    // Face sub-shapes replace the detector normal with their own face normal,
                    // rotated to world space; the support points above were already computed with
                    // the detector's normal.
                    if (this.slidingEnabled && multiShape is JPlaneFaceVertices)
                    {
                        (multiShape as JPlaneFaceVertices).GetNormal(out normal);
                        Series.Transform(ref normal, ref multiBody.Orientation, out normal);
                    }
                    else if (this.continuousEnabled && multiShape is JCapsuleFaceVertices)
                    {
                        (multiShape as JCapsuleFaceVertices).GetNormal(out normal);
                        Series.Transform(ref normal, ref multiBody.Orientation, out normal);
                    }
                    this.RaiseResolved(multiBody, otherBody, ref point1, ref point2, ref normal, penetration);
                }
            }
            BoundingBox.CornerPool.GiveBack(otherCorners);
            multiShape.ReturnWorkingClone();
        }

        /// <summary>
        /// Turns the single contact point into one point per body. Each body's support point in the
        /// direction facing the other body (first along the negated normal, second along the
        /// normal) is projected onto the normal line through point. Example: normal (0,1,0), point
        /// (0,0,0) and a first support of (2,-0.5,1) give distance1 = -0.5 and point1 = (0,-0.5,0).
        /// </summary>
        private void FindSupportPoints(Instrument first, Instrument second, JInjectivVertices firstShape, JInjectivVertices secondShape, ref Series point, ref Series normal, out Series point1, out Series point2)
        {
            Series negatedNormal;
            Series.Negate(ref normal, out negatedNormal);
            Series support1;
            this.SupportMapping(first, firstShape, ref negatedNormal, out support1);
            Series support2;
            this.SupportMapping(second, secondShape, ref normal, out support2);
            Series.Subtract(ref support1, ref point, out support1);
            Series.Subtract(ref support2, ref point, out support2);
            double distance1 = Series.Dot(ref support1, ref normal);
            double distance2 = Series.Dot(ref support2, ref normal);
            Series.Multiply(ref normal, distance1, out support1);
            Series.Multiply(ref normal, distance2, out support2);
            Series.Add(ref point, ref support1, out point1);
            Series.Add(ref point, ref support2, out point2);
        }

        /// <summary>
        /// Support query in world space: the direction is rotated into the shape's local frame and
        /// queried, then the result is rotated back and offset by the body position.
        /// </summary>
        private void SupportMapping(Instrument body, JInjectivVertices shape, ref Series direction, out Series result)
        {
            Series.Transform(ref direction, ref body.InverseOrientation, out result);
            shape.SupportMapping(ref result, out result);
            Series.Transform(ref result, ref body.Orientation, out result);
            Series.Add(ref result, ref body.Position, out result);
        }

        /// <summary>
        /// True when neither body needs simulating, each being asleep or static; detection skips
        /// such pairs.
        /// </summary>
        public bool BothAllowSimulation(Instrument first, Instrument second)
        {
            return (!first.IsAwake || first.IsStatic) && (!second.IsAwake || second.IsStatic);
        }

        /// <summary>
        /// Inclusive axis-aligned overlap on all three axes, so boxes that only touch count; for
        /// example, first X [0,1] and second X [1,2] overlap on X.
        /// </summary>
        public bool OverlapsBounds(Instrument first, Instrument second)
        {
            return first.BoundingBox.Max.X >= second.BoundingBox.Min.X && first.BoundingBox.Min.X <= second.BoundingBox.Max.X && first.BoundingBox.Max.Y >= second.BoundingBox.Min.Y && first.BoundingBox.Min.Y <= second.BoundingBox.Max.Y && first.BoundingBox.Max.Z >= second.BoundingBox.Min.Z && first.BoundingBox.Min.Z <= second.BoundingBox.Max.Z;
        }

        public bool ShouldCollide(Instrument first, Instrument second)
        {
            // With no handler every pair collides; with several subscribers, the multicast call
            // returns the last handler's result.
            if (this.collidedHandler != null)
            {
                return this.collidedHandler(first, second);
            }
            return true;
        }

        public bool TryFilterPair(Instrument first, Instrument second, ref Series point, ref Series normal, double penetration)
        {
            if (this.testHandler != null)
            {
                return this.testHandler(first, second, ref point, ref normal, penetration);
            }
            return true;
        }

        /// <summary>
        /// Final step on every ProcessPair path; nothing happens without a registered handler.
        /// </summary>
        protected void RaiseResolved(Instrument first, Instrument second, ref Series point1, ref Series point2, ref Series normal, double penetration)
        {
            if (this.resolvedHandler != null)
            {
                this.resolvedHandler(first, second, point1, point2, normal, penetration);
            }
        }
    }
}
