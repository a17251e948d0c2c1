using System;
using System.Collections.Generic;
using elneTo.businessLayer;

namespace elneTo.dataLayer
{
    /// <summary>
    /// Base for an area shape: a name plus a bounding box in decimal degrees, x for longitude and y
    /// for latitude.
    /// </summary>
    abstract class Figura
    {
        protected string nome;
        protected double xmin;
        protected double xmax;
        protected double ymin;
        protected double ymax;
        public abstract Boolean inArea(PuntoBean punto);
        public String getNome()
        {
            return nome;
        }
        public double getXmin()
        {
            return this.xmin;
        }
        public double getXmax()
        {
            return this.xmax;
        }
        public double getYmin()
        {
            return this.ymin;
        }
        public double getYmax()
        {
            return this.ymax;
        }
    }

    class PuntoBean
    {
        public String codice = "";
        public int latG = 0;
        public int latP = 0;
        public int latS = 0;
        public String latQ = "";
        public int longG = 0;
        public int longP = 0;
        public int longS = 0;
        public String longQ = "";
        /// <summary>
        /// Kept on the bean but not read by the polygon test.
        /// </summary>
        public int flagOrderXY = 0;
    }
    class Poligono : Figura
    {
        List<PuntoBean> poligono;

        /// <summary>
        /// The box starts at 200 and -200, outside any valid coordinate, so the first vertex sets
        /// all four bounds. An empty list leaves them inverted and the name null. The name comes
        /// from the last vertex, so all vertices are expected to share one code.
        /// </summary>
        public Poligono(List<PuntoBean> poligono)
        {
            this.poligono = poligono;
            this.xmin = 200;
            this.xmax = -200;
            this.ymin = 200;
            this.ymax = -200;

            foreach (PuntoBean p in poligono)
            {
                double x = Utility.convertiDaGradi(p.longG, p.longP, p.longS, p.longQ);
                double y = Utility.convertiDaGradi(p.latG, p.latP, p.latS, p.latQ);
                if (x < xmin) xmin = x;
                if (x > xmax) xmax = x;
                if (y < ymin) ymin = y;
                if (y > ymax) ymax = y;
                this.nome = p.codice;
            }
        }

        /// <summary>
        /// Vertical-ray crossing test: collect the latitudes where each edge crosses the meridian
        /// through the point, sort them, and accept the point if it lies inside any [a,b] pair.
        /// Points on a vertex or on a vertical edge count as inside.
        /// </summary>
        public override Boolean inArea(PuntoBean punto)
        {
            double xp = Utility.convertiDaGradi(punto.longG, punto.longP, punto.longS, punto.longQ); // passo x dec
            double yp = Utility.convertiDaGradi(punto.latG, punto.latP, punto.latS, punto.latQ); // passo y dec

            bool condizione = false;

            // passo il punto al metodo di e lo confronto con i punti del poligono. se ci sono delle intersezioni allora true altrimenti false
            List<double> listaIntersezioniX = new List<double>(); // lista intersezioni dal raggio verticale
            for (int i = 0; i < poligono.Count; i++)
            {
                // The last vertex wraps to index 0, so the ring needs no repeated closing point.
                int j = i < poligono.Count - 1 ? i + 1 : 0; 
                
                PuntoBean vi = poligono[i];
                double x1 = Utility.convertiDaGradi(vi.longG, vi.longP, vi.longS, vi.longQ); // passo x1 dec
                double y1 = Utility.convertiDaGradi(vi.latG, vi.latP, vi.latS, vi.latQ); // passo y1 dec
                PuntoBean vj = poligono[j];
                double x2 = Utility.convertiDaGradi(vj.longG, vj.longP, vj.longS, vj.longQ); // passo x2 dec
                double y2 = Utility.convertiDaGradi(vj.latG, vj.latP, vj.latS, vj.latQ); // passo y2 dec

                // casi limiti
                if (puntoSuVertice(xp, yp, x1, y1, x2, y2)) return true;
                if (puntoSuConfineVerticale(xp, x1, x2))
                {
                    if (puntoCompresoTraEstremi(yp, y1, y2)) return true;
                }
                
                //controllo prima e dopo il punto, solo se sono intersecati lateralmente
                condizione = aggiungiEventualeIntersezione(xp, listaIntersezioniX, x1, y1, x2, y2);
                if (condizione)
                {
                    // The meridian passes exactly through a vertex, which would count that
                    // crossing twice or not at all, so the pairing is not reliable.
                    break; // nel caso in cui il punto coincide con un determinato vertice, interseca il lato sx e dx del poligono, quindi break e intervallo 0
                }
            }
            if (!condizione)
            {
                return intersecaVerticalmente(yp, listaIntersezioniX);
            }
            else
            {
                // Example: 0.03125/3600 ≈ 8.7e-6 degrees. Probing just east and west of the vertex
                // avoids the ambiguous meridian; inside on either side counts as inside.
                double tolleranza = 0.03125/3600; // tolleranza di 1/32 di secondo d'arco
                bool dx = verificaIntorno(xp - tolleranza, yp);
                bool sx = verificaIntorno(xp + tolleranza, yp);
                return dx | sx;
            }
        }

        /// <summary>
        /// Repeats the crossing collection for a shifted x without the vertex and vertical-edge
        /// shortcuts.
        /// </summary>
        private bool verificaIntorno(double x, double y) {
            List<double> listaIntersezioniYnew = new List<double>();
            //controllo su un intorno
            for (int j = 0; j < poligono.Count; j++)
            {
                int jj = j < poligono.Count - 1 ? j + 1 : 0;

                PuntoBean vii = poligono[j];
                double x1 = Utility.convertiDaGradi(vii.longG, vii.longP, vii.longS, vii.longQ); // passo x1 dec
                double y1 = Utility.convertiDaGradi(vii.latG, vii.latP, vii.latS, vii.latQ); // passo y1 dec
                PuntoBean vjj = poligono[jj];
                double x2 = Utility.convertiDaGradi(vjj.longG, vjj.longP, vjj.longS, vjj.longQ); // passo x2 dec
                double y2 = Utility.convertiDaGradi(vjj.latG, vjj.latP, vjj.latS, vjj.latQ); // passo y2 dec

                aggiungiEventualeIntersezione(x, listaIntersezioniYnew, x1, y1, x2, y2);
            }
            return intersecaVerticalmente(y, listaIntersezioniYnew);
        }
         
        // controlla se la y del punto è compresa tra le n(1->4) intersezioni restituite, con intervalli di due a due
        // presuppone che le intersezioni vengano spaiate e non disposte a coppie ordinate
        private bool intersecaVerticalmente(double y, List<double> intersezioni) {
             // Fewer than two crossings cannot bound an interval. With an odd count, the last
             // value is left unpaired.
             if (intersezioni.Count > 1)
             {
                 intersezioni.Sort(); // ordino tutti i punti di intersezione per ottenere un ordinamento verticale
                 for (int i = 0; i < intersezioni.Count - 1; i += 2)
                 {
                     double a = intersezioni[i];
                     double b = intersezioni[i + 1];
                     if (y >= a && y <= b) return true;
                 }
             }
             return false;
        }

        private bool aggiungiEventualeIntersezione(double x, List<double> intersezioni, double x1, double y1, double x2, double y2) {
            // caso in cui verticale e segmento non sono perpendicolari
             if (x1 != x2)
             {  
                 double e = (x - x1) / (x2 - x1); // se converte da x a t devono convertirsi anche y2 e y1
                 // Exact equality means x equals an endpoint longitude; the caller then switches
                 // to the tolerance probe.
                 if (e == 0 || e == 1) {
                     return true;
                 }
                 // Vertical edges (x1 == x2) never add a crossing; puntoSuConfineVerticale handles
                 // points lying on them.
                 if (e > 0 && e < 1)
                 {
                     double y3 = y1 + e * (y2 - y1);
                     intersezioni.Add(y3);
                 }
             }
             return false;
        }

        // controlla se il punto coincide con uno degli estremi del lato
        private bool puntoSuVertice(double x, double y, double x1, double y1, double x2, double y2) {
            if (x == x1 && y == y1) return true;
            else if (x == x2 && y == y2) return true;
            else return false;
        }

        // caso di collineazione tra il punto e un confine verticale
        private bool puntoSuConfineVerticale(double x, double x1, double x2) {
            return x1 == x2 && x == x1;
        }
        // controlla se y è compreso tra gli estremi del lato
        private bool puntoCompresoTraEstremi(double y, double y1, double y2) {
            // Sorting the two ends lets edges run in either direction.
            List<double> l = new List<double>();
            l.Add(y1);
            l.Add(y2);
            l.Sort();
            double min = l[0], max = l[1];
            if (y >= min && y <= max) return true;
            return false;
        }
    }
}
