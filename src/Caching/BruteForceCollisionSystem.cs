/*
 * Finds colliding body pairs by testing every unordered pair of registered bodies, and answers ray
 * casts by testing every body. DetectCollisions runs each pair through the base class's sleep,
 * bounding-box and handler checks. Pairs that pass go to ProcessPair, either directly or as pooled
 * CollisionPair tasks queued on Physics2.ThreadManager, which DetectPair later consumes.
 * TryCastRay keeps the nearest hit that TrySweepBody reports. The swapOrder flag persists across
 * calls and flips after every accepted pair.
 */
using System;
using System.Collections.Generic;
using CollisionEvents;
using Signals;

namespace Caching
{
    /// <summary>
    /// Eine Collision-Detection-Klasse, die jedes Körperpaar prüft.
    /// </summary>
    public class BruteForceCollisionSystem : CollisionSystem
    {
        /// <summary>
        /// Created once in the constructor, so every queued task reuses the same delegate to
        /// DetectPair.
        /// </summary>
        private Action<object> detectPairAction;

        /// <summary>
        /// Flips after each accepted pair and keeps its value between DetectCollisions calls; in
        /// the single-threaded path it alternates which body ProcessPair receives first.
        /// </summary>
        private bool swapOrder;

        private List<Instrument> bodies = new List<Instrument>();

        public BruteForceCollisionSystem()
        {
            this.detectPairAction = new Action<object>(this.DetectPair);
        }

        public override bool TryRemoveBody(Instrument body)
        {
            return this.bodies.Remove(body);
        }

        public override void AddBody(Instrument body)
        {
            // Linear scan; a body may appear only once, otherwise the pair loops would pair it
            // with itself and test it twice against every other body.
            if (this.bodies.Contains(body))
            {
                throw new ArgumentException("The body was already added to the collision system.", "body");
            }
            this.bodies.Add(body);
        }

        public override void DetectCollisions(bool multiThreaded)
        {
            // The inner loop starts at i + 1, so each unordered pair is visited once and no body
            // meets itself; for example, 4 bodies give 3 + 2 + 1 = 6 pairs.
            int count = this.bodies.Count;
            if (multiThreaded)
            {
                for (int i = 0; i < count; i++)
                {
                    for (int j = i + 1; j < count; j++)
                    {
                        // A pair proceeds only if at least one body is awake and not static, their
                        // boxes overlap, and the collided handler accepts it; the handler runs
                        // last, only for pairs that pass the cheaper tests.
                        if (!this.BothAllowSimulation(this.bodies[i], this.bodies[j]) && this.OverlapsBounds(this.bodies[i], this.bodies[j]) && this.ShouldCollide(this.bodies[i], this.bodies[j]))
                        {
                            // Pooled pair objects carry the two bodies to the task and go back to
                            // the pool in DetectPair once processed.
                            CollisionSystem.CollisionPair pair = CollisionSystem.CollisionPair.Pool.GetNew();
                            if (this.swapOrder)
                            {
                                pair.First = this.bodies[i];
                                pair.Second = this.bodies[j];
                            }
                            else
                            {
                                pair.Second = this.bodies[j];
                                pair.First = this.bodies[i];
                            }
                            this.swapOrder = !this.swapOrder;
                            Physics2.ThreadManager.AddTask(this.detectPairAction, pair);
                        }
                    }
                }
                // Runs the tasks queued above; it is called once, after every pair has been
                // queued.
                Physics2.ThreadManager.Execute();
                return;
            }
            for (int i = 0; i < count; i++)
            {
                for (int j = i + 1; j < count; j++)
                {
                    if (!this.BothAllowSimulation(this.bodies[i], this.bodies[j]) && this.OverlapsBounds(this.bodies[i], this.bodies[j]) && this.ShouldCollide(this.bodies[i], this.bodies[j]))
                    {
                        // Example: the first accepted pair with swapOrder false is processed as
                        // (bodies[j], bodies[i]), and the next accepted pair as (bodies[i],
                        // bodies[j]).
                        if (this.swapOrder)
                        {
                            this.ProcessPair(this.bodies[i], this.bodies[j]);
                        }
                        else
                        {
                            this.ProcessPair(this.bodies[j], this.bodies[i]);
                        }
                        this.swapOrder = !this.swapOrder;
                    }
                }
            }
        }

        public override bool TryCastRay(Series rayOrigin, Series rayDelta, RayFilter filter, out Instrument body, out Series normal, out double fraction, bool precise)
        {
            // These values are returned when nothing is hit: null body, zero normal and a fraction
            // of double.MaxValue.
            body = null;
            normal = Series.Zero;
            fraction = double.MaxValue;
            Series tempNormal;
            double tempFraction;
            bool result = false;
            foreach (Instrument candidate in this.bodies)
            {
                // The filter is consulted only for hits nearer than the best so far; a rejected
                // hit leaves the current best unchanged, and a null filter accepts every hit.
                if (this.TrySweepBody(candidate, rayOrigin, rayDelta, out tempNormal, out tempFraction, precise) && tempFraction < fraction && (filter == null || filter(candidate, tempNormal, tempFraction)))
                {
                    body = candidate;
                    normal = tempNormal;
                    fraction = tempFraction;
                    result = true;
                }
            }
            return result;
        }

        public override bool TrySweepBody(Instrument body, Series rayOrigin, Series rayDelta, out Series normal, out double fraction, bool precise)
        {
            fraction = double.MaxValue;
            normal = Series.Zero;
            // Cheap rejection: a segment that misses the body's world bounding box cannot hit its
            // shape.
            if (!body.BoundingBox.SegmentIntersect(ref rayOrigin, ref rayDelta))
            {
                return false;
            }
            if (body.GetShape() is JCapsule)
            {
                JCapsule multiShape = (body.GetShape() as JCapsule).RequestWorkingClone();
                Series tempNormal;
                double tempFraction;
                bool hit = false;
                Series localOrigin;
                // The ray is moved into body-local space only for Prepare, which selects the
                // sub-shapes to test; Raycast still receives the world ray plus the body
                // transform.
                Series.Subtract(ref rayOrigin, ref body.Position, out localOrigin);
                Series.Transform(ref localOrigin, ref body.InverseOrientation, out localOrigin);
                Series localDelta;
                Series.Transform(ref rayDelta, ref body.InverseOrientation, out localDelta);
                for (int count = multiShape.Prepare(ref localOrigin, ref localDelta), i = 0; i < count; i++)
                {
                    multiShape.SetCurrentShape(i);
                    if (RayCaster.Raycast((JShape)multiShape, ref body.Orientation, ref body.InverseOrientation, ref body.Position, ref rayOrigin, ref rayDelta, out tempFraction, out tempNormal) && tempFraction < fraction)
                    {
                        // For plane or capsule faces, the reported normal is replaced by the face
                        // normal, rotated to world space and normalized, when sliding or
                        // continuous handling is enabled.
                        if (this.slidingEnabled && multiShape is JPlaneFaceVertices)
                        {
                            (multiShape as JPlaneFaceVertices).GetNormal(out tempNormal);
                            Series.Transform(ref tempNormal, ref body.Orientation, out tempNormal);
                            tempNormal.Normalize();
                        }
                        else if (this.continuousEnabled && multiShape is JCapsuleFaceVertices)
                        {
                            (multiShape as JCapsuleFaceVertices).GetNormal(out tempNormal);
                            Series.Transform(ref tempNormal, ref body.Orientation, out tempNormal);
                            tempNormal.Normalize();
                        }
                        normal = tempNormal;
                        fraction = tempFraction;
                        hit = true;
                    }
                }
                // The working clone is given back before the branch returns its result.
                multiShape.ReturnWorkingClone();
                return hit;
            }
            return RayCaster.Raycast((JShape)body.GetShape(), ref body.Orientation, ref body.InverseOrientation, ref body.Position, ref rayOrigin, ref rayDelta, out fraction, out normal);
        }

        /// <summary>
        /// Task body for the multi-threaded path: it processes the pooled pair, then returns the
        /// pair to the pool.
        /// </summary>
        private void DetectPair(object state)
        {
            CollisionSystem.CollisionPair pair = state as CollisionSystem.CollisionPair;
            this.ProcessPair(pair.First, pair.Second);
            CollisionSystem.CollisionPair.Pool.GiveBack(pair);
        }
    }
}
