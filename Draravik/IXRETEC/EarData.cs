/*
 * Plain holder of twelve integer settings that default to zero and carry no logic of their own.
 */
namespace Draravik.IXRETEC {
    internal class EarData {
        internal int tubing;
        internal int venting;
        internal int useRECDh;
        internal int useRECDt;
        internal int haType;
        internal int earpiece_RECDt;
        internal int fittingDepth;
        internal int refcoupler_RECDt;
        internal int useREDD;
        internal int option;
        internal int direction;
        internal int mic;
    }
}
