/*
 * Vector helpers for gameplay on the x-z plane. They cover overlap tests for spheres and blocks,
 * repeatable random generators seeded from entity and position hashes, spawn-point pickers,
 * direction spreading within an arc, and angle measurement. The seeded generators feed the
 * position pickers, and most of them discard their first value before returning.
 */
using System.Runtime.CompilerServices;
using Unity.Entities;
using Unity.Mathematics;

namespace NORDEVEX
{
    public static partial class VectorKit
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool CollideSphere(float3 center, float radius, float3 anotherCenter, float anotherRadius)
        {
            return math.distance(center, anotherCenter) < radius + anotherRadius;
        }

        public static float3 CenterizedVector(float3 vector1, float3 vector2)
        {
            // Gives the bisector of two directions. Zero-length or exactly opposite inputs make
            // normalize produce NaN, which CenterizedVectorSafe checks for.
            return math.normalize(math.normalize(vector1) + math.normalize(vector2));
        }

        public static float3 CenterizedVectorSafe(float3 vector1, float3 vector2, float3 defaultValue)
        {
            if (math.length(vector1) == 0 || math.length(vector2) == 0)
            {
                return defaultValue;
            }

            var centerized = math.normalize(math.normalize(vector1) + math.normalize(vector2));

            // Opposite inputs sum to zero, so normalizing yields NaN. For example, (1,0,0) and
            // (-1,0,0) return defaultValue.
            if (math.any(math.isnan(centerized)))
            {
                return defaultValue;
            }

            return centerized;
        }

        /// <summary>
        /// The block's shape selects the test, and LShapeLeft never collides. On a hit, translation
        /// receives a push direction built from the offset away from the block centre, not a push
        /// distance.
        /// </summary>
        public static bool Collide(in VectorBlock vectorBlock, float3 position, float radius, out float3 translation)
        {
            translation = float3.zero;
            if (vectorBlock.shape == BlockShape.Circle)
            {
                var dist = math.distance(position, vectorBlock.center);
                // For circles, size.x is treated as a diameter. A position exactly at the centre
                // still collides but leaves translation at zero, because there is no direction to
                // push along.
                if (dist < vectorBlock.size.x / 2 + radius)
                {
                    if (dist > float.Epsilon)
                    {
                        translation = math.normalize(position - vectorBlock.center).toPinnedY();
                    }

                    return true;
                }

                return false;
            }
            else if (vectorBlock.shape == BlockShape.Square)
            {
                // Subtracting the radius on each axis treats the circle as its bounding square.
                // For example, a centre x of 0, size.x of 4, position x of 2.5 and radius 1 give
                // dx 1.5, which is below 2, so it counts as a hit.
                var dx = math.abs(vectorBlock.center.x - position.x) - radius;

                var dz = math.abs(vectorBlock.center.z - position.z) - radius;

                // Unlike the circle case, a position exactly at the centre reports no collision
                // here.
                if (dx < vectorBlock.size.x / 2 && dz < vectorBlock.size.z / 2 &&
                    math.distance(position, vectorBlock.center) > float.Epsilon)
                {
                    translation = math.normalize(position - vectorBlock.center).toPinnedY();
                    return true;
                }

                return false;
            }
            else if (vectorBlock.shape == BlockShape.LShapeLeft)
            {
                return false;
            }

            // Every other shape uses the same box test but blends the outward direction with the
            // block's own vector before normalizing.
            var distX = math.abs(vectorBlock.center.x - position.x) - radius;
            var distZ = math.abs(vectorBlock.center.z - position.z) - radius;
            if (distX < vectorBlock.size.x / 2 && distZ < vectorBlock.size.z / 2)
            {
                translation = math.normalize(math.normalize(position - vectorBlock.center).toPinnedY() + vectorBlock.vector);
                return true;
            }

            return false;
        }

        public static bool IsBlockCollideOnSide(in VectorBlock vectorBlock, float3 position, float radius,
            float extraPaddingX, float zThreshold)
        {
            var dx = math.abs(vectorBlock.center.x - position.x) - radius;
            var dz = math.abs(vectorBlock.center.z - position.z) - radius;

            // Returns true only when the circle lies beyond the padded x half-width and then
            // either overlaps in z or sits within zThreshold of the z edge.
            if (dx > (vectorBlock.size.x + extraPaddingX) / 2)
            {
                // we are outside
                if (dz < vectorBlock.size.z / 2)
                {
                    return true;
                }

                if (math.abs(dz - vectorBlock.size.z / 2) < zThreshold)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Zero is replaced by 1 because Unity.Mathematics.Random does not accept a zero seed.
        /// </summary>
        public static uint GetUSeed(this float3 positionSeed)
        {
            var uSeed = (uint) positionSeed.GetHashCode();
            if (uSeed == 0)
            {
                uSeed = 1;
            }

            return uSeed;
        }

        public static Unity.Mathematics.Random GetRandom(Entity seedEntity, float3 positionSeed)
        {
            // The same entity and position hashes always give the same sequence. One value is
            // drawn and dropped, and the advanced struct is what gets returned.
            var uSeed = (uint) (positionSeed.GetHashCode() + seedEntity.GetHashCode());
            var r = new Unity.Mathematics.Random(uSeed == 0 ? 1 : uSeed);
            r.NextFloat();
            return r;
        }

        public static Unity.Mathematics.Random GetRandom(int seedInt, float3 positionSeed)
        {
            var uSeed = (uint) (seedInt + positionSeed.GetHashCode());
            var r = new Unity.Mathematics.Random(uSeed == 0 ? 1 : uSeed);
            r.NextFloat();
            return r;
        }

        public static Unity.Mathematics.Random GetRandom(int seedInt, float3 positionSeed, int iteration)
        {
            var uSeed = (uint) (seedInt + positionSeed.GetHashCode());
            var r = new Unity.Mathematics.Random(uSeed == 0 ? 1 : uSeed);
            // Skips iteration values instead of one, so different counts give different streams
            // from the same seed. A count of zero skips nothing.
            for (var i = 0; i < iteration; i++)
            {
                r.NextFloat();
            }

            return r;
        }

        public static Unity.Mathematics.Random GetRandom(int seedInt)
        {
            var uSeed = (uint) seedInt;
            var r = new Unity.Mathematics.Random(uSeed == 0 ? 1 : uSeed);
            r.NextFloat();
            return r;
        }

        public static Unity.Mathematics.Random GetRandom(Entity entity, int seedInt, float3 positionSeed)
        {
            var uSeed = (uint) (entity.GetHashCode() + seedInt + positionSeed.GetHashCode());
            var r = new Unity.Mathematics.Random(uSeed == 0 ? 1 : uSeed);
            r.NextFloat();
            return r;
        }

        public static float3 GetRandomPositionWithRadius(Entity seedEntity, float3 position, float3 targetPosition,
            float radius,
            float2 angleRange)
        {
            // Rotates the offset from the target by a random angle within angleRange, on a
            // randomly chosen side. The point is then placed radius away from the target at y = 0.
            var fromHero = position - targetPosition;
            var random = VectorKit.GetRandom(seedEntity, position);
            var spawnDirectionFromHero = math.rotate(
                quaternion.RotateY(random.NextFloat(angleRange.x, angleRange.y) *
                                   (random.NextBool() ? 1f : -1f)),
                fromHero);

            var targetPos = targetPosition + math.normalize(spawnDirectionFromHero) * radius;
            targetPos.y = 0;
            return targetPos;
        }

        public static float3 RandomPositionNearby(Unity.Mathematics.Random r, float3 pos, float radius)
        {
            // r is taken by value, so the caller's generator is not advanced. Each axis moves by
            // between 1 and radius in a random direction.
            pos.x += r.NextFloat(1f, radius) * (r.NextBool() ? 1f : -1f);
            pos.z += r.NextFloat(1f, radius) * (r.NextBool() ? 1f : -1f);
            return pos;
        }

        /// <summary>
        /// Because r is passed by value, repeated calls with the same generator return the same
        /// direction. RandomNormalizedDirection2 takes r by ref and advances it.
        /// </summary>
        public static float3 RandomNormalizedDirection(Unity.Mathematics.Random r)
        {
            var rAngle = r.NextFloat(-math.PI, math.PI);
            return math.normalize(new float3(math.sin(rAngle), 0, math.cos(rAngle)));
        }

        public static float3 RandomNormalizedDirection2(ref Unity.Mathematics.Random r)
        {
            var rAngle = r.NextFloat(-math.PI, math.PI);
            return math.normalize(new float3(math.sin(rAngle), 0, math.cos(rAngle)));
        }

        public static float3 SafePositionWithDistance(Entity seedEntity, float3 position, float3 targetPosition,
            float radius)
        {
            // A position within 0.1 of the target has no usable direction, so a random direction
            // seeded from the entity and position is used instead.
            if (math.distance(position, targetPosition) < 0.1f)
            {
                var randomDirection = RandomNormalizedDirection(GetRandom(seedEntity, position));
                return targetPosition + (randomDirection * radius);
            }

            var dir = math.normalize(position - targetPosition);

            return targetPosition + dir * radius;
        }

        public static float3 SpreadedDirectionInArc(float3 mainDir, float arc, int dirIndex, int dirAmount)
        {
            // Index 0 sits at -arc/2 and index dirAmount-1 at +arc/2. For example, an arc of π/2
            // with 3 directions gives -π/4, 0 and +π/4.
            if (dirAmount <= 1)
            {
                return mainDir;
            }

            var left = math.rotate(quaternion.RotateY(-arc / 2f), mainDir);
            return math.rotate(quaternion.RotateY((arc / (dirAmount - 1f)) * dirIndex), left);
        }


        public static float3 SpreadedDirectionInArc(float3 mainDir, float arc, int dirIndex, int dirAmount,
            float angleJitterPercentage)
        {
            if (dirAmount <= 1)
            {
                return mainDir;
            }

            var left = math.rotate(quaternion.RotateY(-arc / 2f), mainDir);
            // The jitter is a fraction of the step between neighbouring directions and is added to
            // every index. For example, a step of π/4 with a jitter of 0.5 shifts each direction
            // by π/8.
            var deltaRotate = (arc / (dirAmount - 1f));
            return math.rotate(
                quaternion.RotateY((deltaRotate) * dirIndex +
                                   deltaRotate * angleJitterPercentage),
                left);
        }


        public static float Angle(float3 dir1, float3 dir2, bool isDegree)
        {
            // Expects unit-length inputs, because the dot product is used directly as a cosine.
            var radian = math.acos(math.dot(dir1, dir2));
            if (!isDegree)
            {
                return radian;
            }

            return math.degrees(radian);
        }

        /// <summary>
        /// The default view angle of π/4 is measured from heroForward, so the full visible cone is
        /// twice as wide. A unit that overlaps the hero's position counts as in sight.
        /// </summary>
        public static bool IsOutOfSight(this float3 heroPos, float3 heroForward, float3 unitPos, float viewAngleRad = 0.785398f)
        {
            if (math.distance(unitPos, heroPos) < 0.01f) // overlap position
            {
                return false;
            }

            var dir = math.normalize(unitPos - heroPos);
            var angle = math.acos(math.dot(heroForward, dir));


            return angle > viewAngleRad;
        }
    }
}
