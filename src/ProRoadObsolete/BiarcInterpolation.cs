/*
 * Joins point p1 heading along t1 to point p2 heading along t2 with two circular arcs that meet
 * smoothly, and samples points along them. ComputeArcs picks a length d and places the joint m
 * halfway between p1 + d·t1 and p2 − d·t2. It then asks ComputeArc for each arc's centre, radius
 * and angle. Interpolate maps a fraction of the combined arc length onto one arc, as centre +
 * axis1·cos θ + axis2·sin θ, where a radius of 0 marks a straight piece. The dot-product formulas
 * assume unit-length tangents.
 */
using UnityEngine;

namespace JALVIVIK.ProRoadObsolete
{
    public class BiarcInterpolation
    {
        public class Arc
        {
            public Vector3 m_center;
            public Vector3 m_axis1;
            public Vector3 m_axis2;
            public float m_radius;
            public float m_angle;
            public float m_arcLen;
            public bool m_left;
        };

        public static void ComputeArcs(out Arc pArc1, out Arc pArc2, Vector3 p1, Vector3 t1, Vector3 p2, Vector3 t2) {
            pArc1 = new Arc();
            pArc2 = new Arc();

            const float EPSILON = 0.0001f;
            Vector3 v = p2 - p1;
            float vDotV = Vector3.Dot(v, v);

            // Endpoints closer than 0.01 (squared distance under 1e-4) give two zero-length arcs
            // centred on p1.
            if (vDotV < EPSILON)
            {
                pArc1.m_center = p1;
                pArc2.m_radius = 0.0f;
                pArc1.m_axis1 = v;
                pArc1.m_axis2 = v;
                pArc1.m_angle = 0.0f;
                pArc1.m_arcLen = 0.0f;

                pArc2.m_center = p1;
                pArc2.m_radius = 0.0f;
                pArc2.m_axis1 = v;
                pArc2.m_axis2 = v;
                pArc2.m_angle = 0.0f;
                pArc2.m_arcLen = 0.0f;
                
                return;
            }

            Vector3 t = (t1 + t2);
            float vDotT = Vector3.Dot(v, t);
            float t1Dott2 = Vector3.Dot(t1, t2);

            // d = 2 (1-t1 dot t2)
            float discr = 2.0f * (1.0f - t1Dott2);

            float d;
            // Nearly parallel tangents make the equation for d linear, giving d = v·v / (4·v·t2).
            if (discr < EPSILON)
            {
                // The points are symmetric with respect to the bisecting line.
                float dDotT2 = Vector3.Dot(v, t2);
                // If the chord is also at right angles to the shared tangent, no d exists, so two
                // half circles of radius |v|/4 are built instead. Example: p1 = (0,0,0), p2 =
                // (4,0,0), t1 = t2 = (0,0,1) gives r = 1, centres (1,0,0) and (3,0,0), and each
                // arc is π long.
                if (Mathf.Abs(dDotT2) < EPSILON)
                {
                    float dLen = Mathf.Sqrt(vDotV);
                    float dInvLenSq = 1.0f / vDotV;
                    // Because v·t2 is near 0, this equals t2·|v|², so scaling it by r/|v|² gives
                    // an axis of length r along t2.
                    Vector3 axis = Vector3.Cross(Vector3.Cross(v, t2), v);
                    float r = dLen * 0.25f;
                    Vector3 vtemp = v * -0.25f;
                    pArc1.m_center = p1  - vtemp;
                    pArc1.m_radius = r;
                    pArc1.m_axis1 = vtemp;
                    pArc1.m_axis2 = axis * (r * dInvLenSq);
                    pArc1.m_angle = Mathf.PI;
                    pArc1.m_arcLen = Mathf.PI * r;

                    pArc2.m_center = p2 + vtemp;
                    pArc2.m_radius = r;
                    pArc2.m_axis1 = vtemp * -1;
                    pArc2.m_axis2 = axis * (-r * dInvLenSq);
                    pArc2.m_angle = Mathf.PI;
                    pArc2.m_arcLen = Mathf.PI * r;
                    
                    return;
                }
                else
                {
                    d = vDotV / (4.0f * dDotT2);
                }
            }
            else
            {
                // d is the positive-root solution of discr·d² + 2(v·t)·d − v·v = 0, which puts p1
                // + d·t1 and p2 − d·t2 exactly 2d apart.
                float temp = vDotT * vDotT + discr * vDotV;
                d = (-vDotT + Mathf.Sqrt(temp)) / discr;
            }

            Vector3 tempvec = t1 - t2;
            tempvec = p2 + tempvec * d;
            tempvec = tempvec + p1;
            Vector3 m = tempvec * 0.5f;
            Vector3 p1ToM = m - p1;
            Vector3 p2ToM = m - p2;

            Vector3 center1;
            float rad1;
            float angle1;

            ComputeArc(out center1, out rad1, out angle1, p1, t1, p1ToM);

            Vector3 center2;
            float rad2;
            float angle2;

            ComputeArc(out center2, out rad2, out angle2, p2, t2, p2ToM);

            if (d < 0.0f)
            {
                // ComputeArc always returns the appropriate angle in the interval [0, 180)
                // Adjust the angle for the backward case.
                angle1 = (Mathf.Sign(angle1) * 2.0f * Mathf.PI) - angle1;
                angle2 = (Mathf.Sign(angle2) * 2.0f * Mathf.PI) - angle2;
            }

            pArc1.m_center = center1;
            pArc1.m_radius = rad1;
            pArc1.m_axis1 = (p1 - center1);
            // Arc 2's second axis is reversed because Interpolate walks that arc with θ falling
            // from its angle to 0.
            pArc1.m_axis2 = (t1 * rad1);
            pArc1.m_angle = angle1;
            // A straight piece has no usable angle, so its length is the distance to the joint.
            pArc1.m_arcLen = (rad1 == 0.0f ? p1ToM.magnitude : Mathf.Abs(rad1 * angle1));
            
            pArc2.m_center = center2;
            pArc2.m_radius = rad2;
            pArc2.m_axis1 = (p2 - center2);
            pArc2.m_axis2 = (t2 * -rad2);
            pArc2.m_angle = angle2;
            pArc2.m_arcLen = (rad2 == 0.0f ? p2ToM.magnitude : Mathf.Abs(rad2 * angle2));
        }

        // must have point != center
        static void ComputeArc(out Vector3 pCenter, out float pRadius, out float pAngle, Vector3 point, Vector3 tangent, Vector3 pointToMid) {
            // n is the part of pointToMid at right angles to the tangent. The centre sits on that
            // normal at the distance that makes it equally far from point and from the joint.
            const float epsilon = 0.0001f;

            Vector3 tangentXpointToMid = Vector3.Cross(pointToMid, tangent);

            Vector3 n = Vector3.Cross(tangent, tangentXpointToMid);

            float denom = 2.0f * Vector3.Dot(n, pointToMid);
            // A near-zero denominator means the joint lies along the tangent, so the piece is a
            // straight segment centred halfway along it.
            if (Mathf.Abs(denom) < epsilon)
            {
                pCenter = point + pointToMid * 0.5f;
                pRadius = 0;
                pAngle = 0;
            }
            else
            {
                float tNumerator = (Vector3.Dot(pointToMid, pointToMid));
                float t = tNumerator / denom;

                pCenter = point + (n * t);
                float radius = n.magnitude;
                float radAbs = Mathf.Abs(t * radius);
                float angle;
                if (radAbs < epsilon)
                {
                    angle = 0.0f;
                }
                else
                {
                    float radInv = 1.0f / radAbs;  // >=1/(2*len)
                    Vector3 t0;
                    t0 = point - pCenter;
                    Vector3 t1;
                    t1 = t0 * radInv;
                    t0 += pointToMid;
                    t0 *= radInv;

                    // The acos of the dot product of the unit vectors from the centre to point and
                    // to the joint gives the arc's opening angle.
                    float dotProd = Vector3.Dot(t1, t0);

                    angle = (Mathf.Acos(dotProd) * Mathf.Sign(Vector3.Dot(n, pointToMid)));
                    
                }
                pRadius = radAbs;
                pAngle = angle;
                
                return;
            }
        }

        /// <summary>
        /// Maps frac onto the combined length, with arc 1 covering the start. Example: lengths 3
        /// and 1 with frac 0.5 give arcFrac 2, which falls on arc 1 at param 2/3.
        /// </summary>
        public static Vector3 Interpolate(Arc arc1, Arc arc2, float frac) {
            Vector3 ret = Vector3.zero;
            const float EPSILON = 0.0001f;

            float arcLen = arc1.m_arcLen + arc2.m_arcLen;
            float arcFrac = frac * arcLen;

            if (arcFrac < arc1.m_arcLen)
            {
                // first arc
                if (arc1.m_arcLen < EPSILON)
                {
                    ret = arc1.m_center + arc1.m_axis1;
                }
                else
                {
                    // For a straight first piece, param 0 gives center + axis1 = p1, and param 1
                    // gives center − axis1, the joint.
                    float param = arcFrac / arc1.m_arcLen;
                    if (arc1.m_radius == 0.0f)
                    {
                        // special case straight lines
                        ret = (arc1.m_center + arc1.m_axis1 * (-param * 2.0f + 1.0f));
                    }
                    else
                    {
                        float theta = arc1.m_angle * param;

                        float s = Mathf.Sin(theta);
                        float c = Mathf.Cos(theta);

                        ret = arc1.m_center + arc1.m_axis1 * c;
                        ret += arc1.m_axis2 * s;
                    }
                }
            }
            else
            {
                // second arc
                if (arc2.m_arcLen < EPSILON)
                {
                    ret = arc1.m_center + arc1.m_axis2;
                }
                else
                {
                    float param = (arcFrac - arc1.m_arcLen) / arc2.m_arcLen;

                    if (arc2.m_radius == 0.0f)
                    { 
                        // special case straight lines
                        ret = arc2.m_center + (arc2.m_axis1 * (param * 2.0f - 1.0f));
                    }
                    else
                    {
                        // θ reaches 0 at param 1, giving center + axis1, which ComputeArcs set to
                        // p2.
                        float theta = arc2.m_angle * (1.0f - param);

                        float s = Mathf.Sin(theta);
                        float c = Mathf.Cos(theta);
                            
                        ret = arc2.m_center + arc2.m_axis1 * c;
                        ret += arc2.m_axis2 * s;
                    }

                }

            }
            return ret;
        }
    }
}
