/*
 * Converts between latitude/longitude in degrees and UTM zone, easting and northing in metres,
 * using transverse Mercator series with scale factor ko. Both public methods fill the shared
 * static UTM record on their first call, and every helper reads from it. latlon2utm accepts a
 * forced zone and central meridian. utm2latlon iterates to a footpoint latitude and then corrects
 * it for the easting offset.
 */
using System;
public class UTMConverter
{
    /// <summary>
    /// Ellipsoid constants: a is the semi-major axis, eSquared and e2Squared are the first and
    /// second eccentricity squared, and ap to ep are the coefficients of the meridian-arc series
    /// used by sphtmd.
    /// </summary>
    private struct UTMRec
    {
        public bool initted;
        public double a;
        public double eSquared;
        public double e2Squared;
        public double ap;
        public double bp;
        public double cp;
        public double dp;
        public double ep;
    }

    private const double M_PI = 3.1415926535897931;

    private const double MY_HALF_PI = 1.5707963267948966;

    private const double MY_TWO_PI = 6.2831853071795862;

    private const double ko = 0.9996;

    private static UTMRec UTM;

    private static char[] cArray;

    private static double deg2rad(double deg)
    {
        return deg * M_PI / 180.0;
    }

    private static double rad2deg(double rad)
    {
        return rad / M_PI * 180.0;
    }

    /// <summary>
    /// Splits a packed degrees-and-minutes value: 4530.0 gives 45 degrees plus 30/60, which is
    /// 45.5.
    /// </summary>
    private static double fl2deg(double x)
    {
        int whole = (int)System.Math.Floor(x);
        int degrees = whole / 100;
        double minutes = x - degrees * 100.0;
        return degrees + minutes / 60.0;
    }

    private static double denom(double sphi)
    {
        double sinPhi = System.Math.Sin(sphi);
        return System.Math.Sqrt(1.0 - UTM.eSquared * (sinPhi * sinPhi));
    }

    /// <summary>
    /// Meridional radius of curvature at latitude sphi in radians. sphsn below gives the
    /// prime-vertical radius.
    /// </summary>
    private static double sphsr(double sphi)
    {
        double dn = denom(sphi);
        return UTM.a * (1.0 - UTM.eSquared) / (dn * dn * dn);
    }

    private static double sphsn(double sphi)
    {
        double sinPhi = System.Math.Sin(sphi);
        return UTM.a / System.Math.Sqrt(1.0 - UTM.eSquared * (sinPhi * sinPhi));
    }

    /// <summary>
    /// Arc length along the meridian from the equator to latitude sphi, computed as a sine series
    /// with the coefficients from utmsetup.
    /// </summary>
    private static double sphtmd(double sphi)
    {
        return UTM.ap * sphi - UTM.bp * System.Math.Sin(2.0 * sphi) + UTM.cp * System.Math.Sin(4.0 * sphi) - UTM.dp * System.Math.Sin(6.0 * sphi) + UTM.ep * System.Math.Sin(8.0 * sphi);
    }

    private static void utmsetup()
    {
        // This value is an inverse flattening, so semiMinor = semiMajor (1 - 1/298.257223563).
        // Together with 6378137 m, these define the WGS84 ellipsoid.
        double flattening = 298.257223563;
        double semiMajor = 6378137.0;
        double semiMinor = semiMajor * (flattening - 1.0) / flattening;
        UTM.eSquared = (semiMajor * semiMajor - semiMinor * semiMinor) / (semiMajor * semiMajor);
        UTM.e2Squared = (semiMajor * semiMajor - semiMinor * semiMinor) / (semiMinor * semiMinor);
        // n is the third flattening, and the arc-series coefficients below are derived from it.
        double n = (semiMajor - semiMinor) / (semiMajor + semiMinor);
        UTM.ap = semiMajor * (1.0 - n + 5.0 * (n * n - n * n * n) / 4.0 + 81.0 * (n * n * n * n - n * n * n * n * n) / 64.0);
        UTM.bp = 3.0 * semiMajor * (n - n * n + 7.0 * (n * n * n - n * n * n * n) / 8.0 + 55.0 * (n * n * n * n * n) / 64.0) / 2.0;
        UTM.cp = 15.0 * semiMajor * (n * n - n * n * n + 3.0 * (n * n * n * n - n * n * n * n * n) / 4.0) / 16.0;
        UTM.dp = 35.0 * semiMajor * (n * n * n - n * n * n * n + 11.0 * (n * n * n * n * n) / 16.0) / 48.0;
        UTM.ep = 315.0 * semiMajor * (n * n * n * n - n * n * n * n * n) / 512.0;
        UTM.a = semiMajor;
        UTM.initted = true;
    }

    public static int latlon2utm(double latd, double lond, double xcentred, ref int xzone, ref int yzone, out double easting, out double northing)
    {
        if (!UTM.initted)
        {
            utmsetup();
        }
        int zoneNumber;
        // A zone of 0 means the zone is derived from longitude: -3 gives 30 + 0 = 30, and 9 gives
        // 31 + 1 = 32.
        if (xzone == 0)
        {
            if (lond <= 0.0)
            {
                zoneNumber = 30 + (int)(lond / 6.0);
            }
            else
            {
                zoneNumber = 31 + (int)(lond / 6.0);
            }
        }
        else
        {
            zoneNumber = xzone;
        }
        // Outside 80 S to 84 N no band applies and the letter stays 42. From 72 to 84 the single X
        // band is used.
        int zoneLetter = 42;
        if (latd < 84.0 && latd >= 72.0)
        {
            zoneLetter = cArray[19];
        }
        else if (latd < 72.0 && latd >= -80.0)
        {
            // For example, latitude 45 gives (45+80)/8 = 15, which is band T.
            zoneLetter = cArray[(int)((latd + 80.0) / 8.0)];
        }
        double centralMeridian;
        // An xcentred between -180 and 360 overrides the zone's meridian. Otherwise zone 32 gives
        // 32*6-183 = 9 degrees.
        if (xcentred >= -180.0 && xcentred <= 360.0)
        {
            centralMeridian = deg2rad(xcentred);
        }
        else
        {
            centralMeridian = deg2rad(zoneNumber * 6 - 183);
        }
        double lat = deg2rad(latd);
        double lon = deg2rad(lond);
        double dLon = lon - centralMeridian;
        double sinLat = System.Math.Sin(lat);
        double cosLat = System.Math.Cos(lat);
        double tanLat = sinLat / cosLat;
        double eta = UTM.e2Squared * (cosLat * cosLat);
        double sn = sphsn(lat);
        double tmd = sphtmd(lat);
        double term1 = tmd * ko;
        double term2 = sn * sinLat * cosLat * ko / 2.0;
        double term3 = sn * sinLat * (cosLat * cosLat * cosLat) * ko * (5.0 - tanLat * tanLat + 9.0 * eta + 4.0 * (eta * eta)) / 24.0;
        double falseNorthing;
        // Southern points get a 10,000,000 m false northing so that their northings stay positive.
        if (lat < 0.0)
        {
            falseNorthing = 10000000.0;
        }
        else
        {
            falseNorthing = 0.0;
        }
        northing = falseNorthing + term1 + dLon * dLon * term2 + dLon * dLon * dLon * dLon * term3 + dLon * dLon * dLon * dLon * dLon * dLon + 0.5;
        if (northing >= 9999999.0)
        {
            northing = 9999999.0;
        }
        double term6 = sn * cosLat * ko;
        double term7 = sn * (cosLat * cosLat * cosLat) * (1.0 - tanLat * tanLat + eta) / 6.0;
        double falseEasting = 500000.0;
        // Easting is offset by 500000 m so that points west of the central meridian stay positive.
        easting = falseEasting + dLon * term6 + dLon * dLon * dLon * term7 + 0.5;
        xzone = zoneNumber;
        yzone = zoneLetter;
        return 1;
    }

    public static int utm2latlon(int utmXZone, char utmYZone, double easting, double northing, out double latd, out double lond)
    {
        if (!UTM.initted)
        {
            utmsetup();
        }
        double falseNorthing;
        // Bands C to M, in either case, are southern, so their 10,000,000 m false northing is
        // taken back out.
        if ((utmYZone <= 'M' && utmYZone >= 'C') || (utmYZone <= 'm' && utmYZone >= 'c'))
        {
            falseNorthing = 10000000.0;
        }
        else
        {
            falseNorthing = 0.0;
        }
        double tmd = (northing - falseNorthing) / ko;
        double sr = sphsr(0.0);
        // The first guess divides the arc length by the meridian radius at the equator. Five
        // Newton steps then refine footLat until sphtmd(footLat) matches tmd.
        double footLat = tmd / sr;
        double term1, term2, term3, term4;
        for (int i = 0; i < 5; i++)
        {
            term1 = sphtmd(footLat);
            sr = sphsr(footLat);
            footLat += (tmd - term1) / sr;
        }
        sr = sphsr(footLat);
        double sn = sphsn(footLat);
        double sinLat = System.Math.Sin(footLat);
        double cosLat = System.Math.Cos(footLat);
        double tanLat = sinLat / cosLat;
        double eta = UTM.e2Squared * (cosLat * cosLat);
        double falseEasting = 500000.0;
        double dx = easting - falseEasting;
        term1 = tanLat / (2.0 * sr * sn * (ko * ko));
        term2 = tanLat * (5.0 + 3.0 * (tanLat * tanLat) + eta - 4.0 * (eta * eta) - 9.0 * (tanLat * tanLat) * eta) / (24.0 * sr * (sn * sn * sn) * (ko * ko * ko * ko));
        // The footpoint latitude is corrected by even powers of the easting offset dx, and
        // longitude below is built from odd powers.
        double lat = footLat - dx * dx * term1 + dx * dx * dx * dx * term2;
        term3 = 1.0 / (sn * cosLat * ko);
        term4 = (1.0 + 2.0 * (tanLat * tanLat) + eta) / (6.0 * (sn * sn * sn) * cosLat * (ko * ko * ko));
        double dLon = dx * term3 - dx * dx * dx * term4;
        // Here the central meridian comes only from the zone, with no override as in latlon2utm,
        // so zone 32 gives 9 degrees.
        double centralMeridian = deg2rad(utmXZone * 6 - 183.0);
        double lon = centralMeridian + dLon;
        lond = rad2deg(lon);
        latd = rad2deg(lat);
        return 0;
    }

    static UTMConverter()
    {
        cArray = "CDEFGHJKLMNPQRSTUVWX".ToCharArray();
    }
}
