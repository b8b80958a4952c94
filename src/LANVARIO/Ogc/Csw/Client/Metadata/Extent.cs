using System;
using System.Globalization;

namespace LANVARIO.Ogc.Csw.Client.Metadata
{
    /// <summary>
    /// This class  returns Extent.
    /// </summary>
    public class Extent
    {
        #region --Class Members--
        private double maxX;
        private double maxY;
        private double minX;
        private double minY;

        /// <summary>
        /// Gets or sets the MaxX.
        /// </summary>
        /// <value>The MaxX.</value>
        public double MaxX
        {
            get { return maxX; }
            set { maxX = value; }
        }

        /// <summary>
        /// Gets or sets the MaxY.
        /// </summary>
        /// <value>The MaxY.</value>
        public double MaxY
        {
            get { return maxY; }
            set { maxY = value; }
        }

        /// <summary>
        /// Gets or sets the MinX.
        /// </summary>
        /// <value>The MinX.</value>
        public double MinX
        {
            get { return minX; }
            set { minX = value; }
        }

        /// <summary>
        /// Gets or sets the MinY.
        /// </summary>
        /// <value>The MinY.</value>
        public double MinY
        {
            get { return minY; }
            set { minY = value; }
        }

        #endregion

        /// <summary>
        /// creates an instance of Extent class. MapInfo gives the numbers with a period as decimal
        /// separator, whatever the culture.
        /// </summary>
        public Extent(string MaxX,string MaxY,string MinX,string MinY)
        {
            maxX = Convert.ToDouble(MaxX, CultureInfo.InvariantCulture);
            maxY = Convert.ToDouble(MaxY, CultureInfo.InvariantCulture);
            minX = Convert.ToDouble(MinX, CultureInfo.InvariantCulture);
            minY = Convert.ToDouble(MinY, CultureInfo.InvariantCulture);
        }

    }
}
