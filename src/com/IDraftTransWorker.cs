/*
 * COM interfaces for a worker that loads and saves translation pairs and exposes them through
 * caller callbacks. forEach calls itemProc with a file name, a source and a translation. addAll
 * works the other way round: it passes an item-adding callback into the caller's addAllProc, which
 * calls it for each pair to add.
 */
using System.Runtime.InteropServices;

namespace valdavia.draft_preprocess.com
{
    [ComVisible(true)][InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDraftTransWorker
    {
        void loadFromFile(string aFileName);
        void saveToFile(string aFileName);
        void forEach(IDraftTransWorkerForEachProc aProc);
        void addAll(IDraftTransWorkerAddAllProc aProc);
    }

    [ComVisible(true)][InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDraftTransWorkerForEachProc
    {
        void itemProc(string aFileName, string aOrgin, string aTrans);
    }

    [ComVisible(true)][InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDraftTransWorkerAddAllProc
    {
        void addAllProc(IDraftTransWorkerAddItemProc aAddItemProc);
    }

    [ComVisible(true)][InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDraftTransWorkerAddItemProc
    {
        void itemProc(string aOrgin, string aTrans, string aInfo);
    }
}
