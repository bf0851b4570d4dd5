// Stands in for the missing IEngineSearch of the vendored Chinese-chess engine: the searcher EngineApi drives.
namespace CSharpCChessEngine
{
    public interface IEngineSearch
    {
        void init();
        void forceStop();
        void enablePonder(bool ponder);
        bool isEngineResign();
        bool hasDrawOffer();

        /// <summary>Best move for the side to move within millis; 0 when it has none.</summary>
        int suggestMove(int millis);

        /// <summary>Like suggestMove, also bounded by depth; sets the resign flag when there is no move.</summary>
        int searchMain(int depth, int millis);

        /// <summary>Stops a running search and clears the flags, for a newly loaded game.</summary>
        void refresh();
    }
}
