/*
 * Stores a phase angle in radians and degrees at once. Each property setter writes its own field
 * and recomputes the other, so the pair stays consistent. The constructor goes through whichever
 * setter EPhaseType selects.
 */
using System;

namespace Connect.Tools.Standards
{
    public class Phase
    {
        private double phaseValueRad;
        private double phaseValueDegree;

        public Phase(double value, EPhaseType phaseType)
        {
            if (phaseType == EPhaseType.Degree)
            {
                this.PhaseValueDegree = value;
            }
            else
            {
                this.PhaseValueRad = value;
            }
        }

        public double PhaseValueRad
        {
            get 
            { 
                return this.phaseValueRad; 
            }
            set 
            { 
                this.phaseValueRad = value;
                // Degrees = rad / 2π × 360, so π gives 180. Values are not wrapped, so 4π gives
                // 720.
                this.phaseValueDegree = ((this.phaseValueRad / (2 * Math.PI)) * 360);
            }
        }

        public double PhaseValueDegree
        {
            get 
            { 
                return this.phaseValueDegree; 
            }
            set 
            { 
                this.phaseValueDegree = value;
                this.phaseValueRad = (this.phaseValueDegree / (360)) * 2 * Math.PI;
            }
        }

        /// <summary>
        /// Compares both fields with exact double equality, so angles reached by different routes
        /// can differ by rounding and compare unequal. GetHashCode uses radians only, which stays
        /// consistent with this.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as Phase;
            return other != null && (this.phaseValueDegree == other.PhaseValueDegree) &&
                    (this.phaseValueRad == other.PhaseValueRad);
        }

        public override int GetHashCode()
        {
            return this.phaseValueRad.GetHashCode();
        }
    }
}
