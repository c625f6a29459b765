/*
 * COM entry point of the library. It creates builders and translation workers, reports supported
 * file formats, and creates, fills and syncs corpus and term libraries. It also accepts a login
 * and a caller-supplied word counter, and every other COM interface is reached through it.
 */
using System.Runtime.InteropServices;

namespace valdavia.draft_preprocess.com
{
    [ComVisible(true)][InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDraftPreprocessLibrary
    {
        IWaitTransDraftBuilder createWtdBuilder();
        IFinalTransDraftBuilder createFdBuilder();

        string supportOdFileFormat();
        string supportWtdFileFormat();

        bool isSupportOdFileName(string aFileName);
        bool isSupportWtdFileName(string aFileName);

        string queryHuoyunLibList(int aOrginLang, int aTransLang);

        int createCorpusLib(string aName, string aClientName, string aMemo, int aOrginLang, int aTransLang);

        bool addCorpusLib(int alibId, string aName, string aClientName, string aMemo, int aOrginLang, int aTransLang, string aSentences);


        void syncLib(string aLibId, bool aIsTerm);
        /// <summary>
        /// Both counts are out parameters, so C# requires them to be assigned on every normal
        /// return, whatever the bool result is.
        /// </summary>
        bool libSyncState(string aLibId, bool aIsTerm, out int aLocalCount, out int aServerCount);
        bool libSyncLocalState(string aLibId, bool aIsTerm, out int aLocalCount);
        void triggerSync();

        void handleAll();

        bool relogin(string aName, string aPassword);

        void setCalcTextWordNumber(ICalcTextWordNumber aInterface);

        IDraftTransWorker createDraftTransWorker();
        string readDocument(string aFileName, int aLang);
    }
}
