/*
 * Stores a colour as hue, saturation and lightness. The setters keep hue in 0..360 and clamp
 * saturation and lightness to 0..1. The three-argument constructor writes the fields directly, so
 * its values are stored unwrapped and unclamped.
 */
namespace HSL_ColorModel
{
    public class HSL
    {
        private float m_h, m_s, m_l;
        /// <summary>
        /// Hue wraps into 0..360, so 370 becomes 10 and -120 becomes 240.
        /// </summary>
        public float H
        {
            get
            {
                return m_h;
            }
            set
            {
                // C# % keeps the sign of the dividend, so -120 % 360 is -120. Adding 360 and
                // taking % again makes it positive, and 360 itself becomes 0.
                m_h = (value % 360 + 360) % 360;
            }
        }

        public float S
        {
            get
            {
                return m_s;
            }
            set
            {
                m_s = value;
                // For example, 1.5 becomes 1 and -0.2 becomes 0.
                m_s = m_s < 0 ? 0 : m_s > 1 ? 1 : m_s;
            }
        }

        public float L
        {
            get
            {
                return m_l;
            }
            set
            {
                m_l = value;
                m_l = m_l < 0 ? 0 : m_l > 1 ? 1 : m_l;
            }
        }

        public HSL()
        {
            
        }

        public HSL(float h, float s, float l)
        {
            // These bypass the property setters, so callers must pass values already in range.
            m_h = h;
            m_s = s;
            m_l = l;
        }
    }
}
