/*
 * Tests elneTo's coordinate, time-zone and polygon code through reflection. The static fields find
 * the internal types by name when the class is first used, and small helpers wrap each reflective
 * call so the tests read like plain calls. ConvertiCoordinate returns its two strings through out
 * parameters. GPS calls a one-argument static method of GPS. P and Poligono build PuntoBean points
 * and a Poligono over a typed list, and InArea then queries that polygon. The polygon cases cover
 * points inside, outside, on sides, on vertices and on the meridian through a vertex.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using elneTo.core;
using Xunit;

namespace GiornaleDiBordo.Tests
{
    /// <summary>
    /// elneTo's position rules: the compact DDMMSSO / DDDMMSSO strings shown as degrees, the time
    /// zone taken from the position, and the point-in-area test that finds the FAO zone of a
    /// position. GPS, Poligono and PuntoBean are internal to elneTo, so they are reached by name.
    /// </summary>
    public class ElneToCoordinateTests
    {
        /// <summary>
        /// Request only anchors the assembly. Passing true to GetType makes a missing or renamed
        /// internal type throw while the static fields initialise, so every test in the class fails
        /// at once instead of running with a null Type.
        /// </summary>
        private static readonly Assembly elneTo = typeof(Request).Assembly;
        private static readonly Type gps = elneTo.GetType("elneTo.core.GPS", true);
        private static readonly Type puntoBean = elneTo.GetType("elneTo.dataLayer.PuntoBean", true);
        private static readonly Type poligono = elneTo.GetType("elneTo.dataLayer.Poligono", true);

        [Fact]
        public void ConvertiCoordinate_MostraGradiPrimiSecondi()
        {
            // Longitude goes first and latitude second. An eight-character longitude loses its
            // leading zero, so "0123045E" becomes "12°30'45E". The latitude keeps its two degree
            // digits as written, so "051020S" stays "05°10'20S".
            Assert.Equal(new[] { "12°30'45E", "45°30'45N" }, ConvertiCoordinate("0123045E", "453045N"));
            Assert.Equal(new[] { "150°30'45W", "05°10'20S" }, ConvertiCoordinate("1503045W", "051020S"));
            // A longitude stored with two-digit degrees (DDMMSSO).
            Assert.Equal(new[] { "12°30'45E", "45°30'45N" }, ConvertiCoordinate("123045E", "453045N"));
            // A string too short for its layout leaves both outputs empty.
            Assert.Equal(new[] { "", "" }, ConvertiCoordinate("0123", "453045N"));
        }

        [Fact]
        public void FusoOrario_DallaPosizioneEScostamentoGmt()
        {
            // Off Civitavecchia: Rome's zone, +2 h in summer and +1 h in winter.
            DateTime estate = TimeZoneService.GetLocalTime(42.05, 11.7, new DateTime(2026, 7, 1, 10, 0, 0, DateTimeKind.Utc), out int offsetEstate);
            // This instant has Unspecified kind, yet 10:00 still comes back as 11:00, so the input
            // is taken as UTC either way. The offsets come back in seconds: 7200 is two hours and
            // 3600 is one.
            DateTime inverno = TimeZoneService.GetLocalTime(42.05, 11.7, new DateTime(2026, 1, 15, 10, 0, 0), out int offsetInverno);
            Assert.Equal(new DateTime(2026, 7, 1, 12, 0, 0), estate);
            Assert.Equal(7200, offsetEstate);
            Assert.Equal(new DateTime(2026, 1, 15, 11, 0, 0), inverno);
            Assert.Equal(3600, offsetInverno);

            // ConvertToGmtOffset turns seconds into "GMT±hh:mm". 19800 s is 5.5 h, giving
            // "GMT+05:30", and -12600 s is -3.5 h, giving "GMT-03:30". ConvertFromGmtOffset turns
            // the text back into the same seconds.
            Assert.Equal("GMT+05:30", GPS("ConvertToGmtOffset", 19800));
            Assert.Equal("GMT-03:30", GPS("ConvertToGmtOffset", -12600));
            Assert.Equal(19800, GPS("ConvertFromGmtOffset", "GMT+05:30"));
            Assert.Equal(-12600, GPS("ConvertFromGmtOffset", "GMT-03:30"));
            // Text without the GMT prefix or without the colon yields 0 rather than an exception.
            Assert.Equal(0, GPS("ConvertFromGmtOffset", "UTC+01:00"));
            Assert.Equal(0, GPS("ConvertFromGmtOffset", "GMT+0100"));
        }

        [Fact]
        public void Poligono_InArea_DentroEFuoriNeiQuattroEmisferi()
        {
            // A two-degree square from 40N to 42N and from 10E to 12E; points on its boundary
            // count as inside.
            object tirreno = Poligono(P(40, 0, "N", 10, 0, "E"), P(40, 0, "N", 12, 0, "E"), P(42, 0, "N", 12, 0, "E"), P(42, 0, "N", 10, 0, "E"));
            Assert.True(InArea(tirreno, P(41, 0, "N", 11, 0, "E")));
            Assert.True(InArea(tirreno, P(40, 0, "N", 11, 30, "E")));   // on a horizontal side
            Assert.False(InArea(tirreno, P(43, 0, "N", 11, 0, "E")));

            // The same square south of the equator and west of Greenwich. Changing only the
            // hemisphere letter of the test point moves it outside, so the N/S and E/W letters
            // take part in the position and not just the degree numbers.
            object atlantico = Poligono(P(10, 0, "S", 20, 0, "W"), P(10, 0, "S", 22, 0, "W"), P(12, 0, "S", 22, 0, "W"), P(12, 0, "S", 20, 0, "W"));
            Assert.True(InArea(atlantico, P(11, 0, "S", 21, 0, "W")));
            Assert.False(InArea(atlantico, P(11, 0, "N", 21, 0, "W")));
            Assert.False(InArea(atlantico, P(11, 0, "S", 21, 0, "E")));
        }

        [Fact]
        public void Poligono_InArea_VerticiLatiVerticaliEMeridianoPerUnVertice()
        {
            object quadrato = Poligono(P(40, 0, "N", 10, 0, "E"), P(40, 0, "N", 12, 0, "E"), P(42, 0, "N", 12, 0, "E"), P(42, 0, "N", 10, 0, "E"));
            Assert.True(InArea(quadrato, P(42, 0, "N", 12, 0, "E")));   // a vertex
            Assert.True(InArea(quadrato, P(41, 0, "N", 10, 0, "E")));   // a vertical side
            Assert.False(InArea(quadrato, P(43, 0, "N", 10, 0, "E")));  // on that side's meridian, beyond it
            Assert.False(InArea(quadrato, P(41, 0, "N", 9, 59, "E")));

            // The meridian through the apex crosses two sides at that vertex.
            object triangolo = Poligono(P(40, 0, "N", 10, 0, "E"), P(40, 0, "N", 12, 0, "E"), P(42, 0, "N", 11, 0, "E"));
            Assert.True(InArea(triangolo, P(41, 0, "N", 11, 0, "E")));
            Assert.False(InArea(triangolo, P(43, 0, "N", 11, 0, "E")));
            // The left side runs from 40N 10E to 42N 11E, so at 10°20'E it lies at 40 + 2 ×
            // (20/60) = 40°40'N. A point at 40°30'N is below that side and inside; a point at
            // 41°40'N is above it and outside.
            Assert.True(InArea(triangolo, P(40, 30, "N", 10, 20, "E")));
            Assert.False(InArea(triangolo, P(41, 40, "N", 10, 20, "E")));
        }

        /// <summary>
        /// Invoke copies the out values back into the args array, so the array has to be kept in
        /// order to read slots 2 and 3 after the call.
        /// </summary>
        private static string[] ConvertiCoordinate(string longitudine, string latitudine)
        {
            object[] args = { longitudine, latitudine, null, null };
            gps.GetMethod("ConvertiCoordinate").Invoke(null, args);
            return new[] { (string)args[2], (string)args[3] };
        }

        /// <summary>
        /// Serves only public static methods that take one argument. The result comes back boxed,
        /// and Assert.Equal compares it by value.
        /// </summary>
        private static object GPS(string metodo, object argomento)
        {
            return gps.GetMethod(metodo).Invoke(null, new[] { argomento });
        }

        private static object P(int latG, int latP, string latQ, int longG, int longP, string longQ)
        {
            // Passing true lets Activator use a non-public parameterless constructor. The
            // coordinates are then written to the public fields by name.
            object p = Activator.CreateInstance(puntoBean, true);
            puntoBean.GetField("latG").SetValue(p, latG);
            puntoBean.GetField("latP").SetValue(p, latP);
            puntoBean.GetField("latQ").SetValue(p, latQ);
            puntoBean.GetField("longG").SetValue(p, longG);
            puntoBean.GetField("longP").SetValue(p, longP);
            puntoBean.GetField("longQ").SetValue(p, longQ);
            return p;
        }

        private static object Poligono(params object[] vertici)
        {
            // The list must be a List<PuntoBean> built at run time, because a List<object> would
            // not match the parameter of the Poligono constructor.
            IList lista = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(puntoBean));
            foreach (object v in vertici) lista.Add(v);
            // NonPublic is included so that a non-public constructor taking the list can also be
            // found.
            return Activator.CreateInstance(poligono, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { lista }, null);
        }

        private static bool InArea(object figura, object punto)
        {
            return (bool)poligono.GetMethod("inArea").Invoke(figura, new[] { punto });
        }
    }
}
