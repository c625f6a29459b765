/*
 * Wraps a native matching library that is loaded from disk at run time, behind one process-wide
 * instance. Each public method takes the same lock, resolves the library's exports if needed,
 * makes sure a session handle is logged in, and then makes its native calls. Login depends on a
 * companion agent process, which is started or restarted as needed, and on credentials that are
 * read once from an account file or set through relogin. Query calls give the library a large
 * character buffer, parse the JSON it writes back, and return only its data part, or null when its
 * result flag is false. Most failures are rethrown as ApplicationException; createCorpusLib and
 * relogin report failure through their return value instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace valdavia.draft_preprocess.business.corpus
{
    /// <summary>
    /// Sealed, with a private constructor, so Instance is the only object; the loaded function
    /// delegates and the session handle in its fields are shared by every caller.
    /// </summary>
    public sealed class THuoYunManager
    {
        public static THuoYunManager Instance
        {
            get { return FInstance; }
        }
        
        /// <summary>
        /// Built by the static initializer, so Instance needs no lazy creation or locking of its
        /// own.
        /// </summary>
        private static readonly THuoYunManager FInstance = new THuoYunManager();
        
        THuoYunManager() {}
        
        ~THuoYunManager()
        {
            lock (FLock)
            {
                logout();
            }
        }
        
        #region DLL & func

        
        /// <summary>
        /// Declared to return a 32-bit module handle, where zero means failure; SetLastError lets
        /// Marshal.GetLastWin32Error read the reason afterwards.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "LoadLibraryExW", SetLastError=true)]
        static extern int LoadLibraryEx(
          [MarshalAs(UnmanagedType.LPWStr)]
          string lpLibFileName, int hFile, uint dwFlags);

        /// <summary>
        /// Finds an exported function by its ANSI name in a module returned by LoadLibraryEx; a
        /// zero pointer means the export was not found.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern IntPtr GetProcAddress(
          Int32 hModule,
          [MarshalAs(UnmanagedType.LPStr)]
          string lpProcName);
        
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool FreeLibrary(Int32 hModule);

        /// <summary>
        /// Resolves one export and wraps it as a delegate of aType, which must match the native
        /// signature. A missing export throws, with the Win32 error code in the message, so
        /// handleDll stops part way through.
        /// </summary>
        private Delegate loadFunc(Int32 aModule, string aFuncName, Type aType) {
            IntPtr mPtr = GetProcAddress(aModule, aFuncName);
            if (mPtr == IntPtr.Zero)
            {
                throw new ApplicationException("加载火云译客失败！(" + Marshal.GetLastWin32Error() + ")");
            }
            return Marshal.GetDelegateForFunctionPointer(mPtr, aType);
        }
        
        #endregion
        
        #region


        /// <summary>
        /// Assigned last in handleDll, so a non-null value here means that every other delegate
        /// below was resolved too.
        /// </summary>
        private TInitial FInitialFunc;

        private TLogin FLoginFunc;

        private TAddLib FAddLibFunc;

        private TBatchAddCorpus FBatchAddCorpusFunc;

        private TGeneralMatch FGeneralMatchFunc;

        private TGetLibList FGetLibListFunc;

        private TDoSync FDoSyncFunc;

        private TCheckLibStatus FCheckLibStatusFunc;

        private TCheckLocalLibStatus FCheckLocalLibStatusFunc;

        private TIsIndexFinished FIsIndexFinishedFunc;

        private TCallSync FCallSyncFunc;


        /// <summary>
        /// Session handle returned by Initial and passed to every native call. IntPtr.Zero means no
        /// logged-in session, and handleLogin sets it back to zero after each failed attempt.
        /// </summary>
        private IntPtr FHandle;

        /// <summary>
        /// Becomes true once credentials are known, either from the account file or from relogin;
        /// until then handleUserPassword reads the file again on each call.
        /// </summary>
        private Boolean FHandleUserPasswordLoaded = false;

        private String FHandleUser;

        private String FHandlePassword;

        #endregion


        /// <summary>
        /// Serialises every public native call, and the finalizer's call to logout, so the handle
        /// and delegates are never used by two threads at once.
        /// </summary>
        private object FLock = new object();

        /// <summary>
        /// Returns the library folder, or a file inside it when aName is not empty.
        /// BaseDirectory\HuoYun\MatchDll is used when that folder exists, otherwise BaseDirectory
        /// itself. The library, the agent executable and the path given to Initial all come from
        /// here, so they always resolve to the same folder.
        /// </summary>
        private string huoyunPath(string aName)
        {
            String mPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HuoYun", "MatchDll");
            if (!Directory.Exists(mPath))
            {
                mPath = AppDomain.CurrentDomain.BaseDirectory;
            }
            if (String.IsNullOrEmpty(aName))
            {
                return mPath;
            }
            return Path.Combine(mPath, aName);
        }

        /// <summary>
        /// Loads MatchDll.dll and resolves every export the class uses, once per process. The
        /// FInitialFunc check at the top makes later calls return at once.
        /// </summary>
        private void handleDll()
        {
            if (FInitialFunc != null)
            {
                return;
            }

            // The standard Win32 flag that makes the loader search for the DLL's own dependencies
            // starting in the DLL's folder rather than the application folder.
            const uint LOAD_WITH_ALTERED_SEARCH_PATH = 8;
            var mLib = LoadLibraryEx(huoyunPath("MatchDll.dll"), 0, LOAD_WITH_ALTERED_SEARCH_PATH);

            if (mLib == 0)
            {
                throw new ApplicationException("加载火云译客失败！(" + Marshal.GetLastWin32Error() + ")");
            }

            // If any lookup from here on throws, FInitialFunc stays null, so the next public call
            // loads the library and resolves every export again.
            FLoginFunc = (TLogin)loadFunc(mLib, "Login", typeof(TLogin));

            FAddLibFunc = (TAddLib)loadFunc(mLib, "AddLib", typeof(TAddLib));

            FBatchAddCorpusFunc = (TBatchAddCorpus)loadFunc(mLib, "BatchAddCorpus", typeof(TBatchAddCorpus));

            FGeneralMatchFunc = (TGeneralMatch)loadFunc(mLib, "GeneralMatch", typeof(TGeneralMatch));

            FGetLibListFunc = (TGetLibList)loadFunc(mLib, "GetLibList", typeof(TGetLibList));

            FDoSyncFunc = (TDoSync)loadFunc(mLib, "Sync", typeof(TDoSync));

            FCheckLibStatusFunc = (TCheckLibStatus)loadFunc(mLib, "CheckLibStatus", typeof(TCheckLibStatus));

            FCheckLocalLibStatusFunc = (TCheckLocalLibStatus)loadFunc(mLib, "CheckLocalLibStatus", typeof(TCheckLocalLibStatus));

            FIsIndexFinishedFunc = (TIsIndexFinished)loadFunc(mLib, "IsIndexFinished", typeof(TIsIndexFinished));

            FCallSyncFunc = (TCallSync)loadFunc(mLib, "CallSync", typeof(TCallSync));

            // 最后设置：只有全部函数都已加载，才跳过加载
            FInitialFunc = (TInitial)loadFunc(mLib, "Initial", typeof(TInitial));

        }


        /// <summary>
        /// Ensures a logged-in handle, reusing the current one unless aForce is set. It makes up to
        /// three attempts. Each attempt makes sure the agent process is running, calls Initial, and
        /// then calls Login with the stored credentials. A failed attempt kills the agent processes
        /// it found and waits 5 seconds before the next one. After the third failure it throws.
        /// Exceptions other than SEHException leave the loop at once.
        /// </summary>
        private void handleLogin(bool aForce)
        {
            if (!aForce && FHandle != IntPtr.Zero)
            {
                return;
            }

            // Counts attempts, starting at 1. Both the SEHException branch and the check after the
            // try give up once this reaches 3.
            int mTryCount = 0;
            while (true)
            {
                mTryCount++;

                var mList = new List<Process>();
                try
                {
                    mList.Clear();

                    var mPath = huoyunPath("clientAgent_DraftPreprocess.exe");

                    // Only agents running from the expected path are collected, compared without
                    // regard to case, so an agent with the same name started from another folder
                    // is neither reused nor killed.
                    foreach(var mProcess in Process.GetProcessesByName("clientAgent_DraftPreprocess")) 
                    {
                        if (mProcess.MainModule != null && string.Equals(mProcess.MainModule.FileName, mPath, StringComparison.OrdinalIgnoreCase))
                        {
                             mList.Add(mProcess);
                        }
                    }

                    // No matching agent is running, so one is started with -p pointing at a
                    // per-user folder under ApplicationData; the folder is created first if it is
                    // missing.
                    if (mList.Count == 0)
                    {
                        var mDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "HuoyunForDraftPreprocess");
                        if (!Directory.Exists(mDataPath))
                        {
                            Directory.CreateDirectory(mDataPath);
                        }

                        Trace.WriteLine("handleLogin startProcess = " + mPath + " -p \"" + mDataPath + "\"");
                        if (Process.Start(mPath, "-p \"" + mDataPath + "\"") == null) 
                        {
                            Trace.WriteLine("handleLogin startProcess ret = null");
                        }

                        // Fixed 10-second wait that gives the new agent time to start before
                        // Initial is called. The started process is not added to mList, so it is
                        // not killed if this attempt fails.
                        System.Threading.Thread.Sleep(10 * 1000);
                    }

                    var mDirPath = huoyunPath("");
                    // A zero handle from Initial skips Login, and the attempt counts as failed.
                    FHandle = FInitialFunc(mDirPath);
                    if (FHandle != IntPtr.Zero)
                    {
                        String mUser, mPassword;
                        handleUserPassword(out mUser, out mPassword);
                        Trace.WriteLine(String.Format("Huoyun logon start: ({1}) {0: yyyyMMdd HHmmss.fff}", DateTime.Now, mUser));
                        var mRet = FLoginFunc(FHandle, mUser ?? "", mPassword ?? "");
                        Trace.WriteLine(String.Format("Huoyun logon end: (ret: {1}) {0: yyyyMMdd HHmmss.fff}", DateTime.Now, mRet));
                        if (mRet)
                        {
                            break;
                        }
                        // Login returned false, so the handle is dropped, and a later call will
                        // not treat it as logged in.
                        FHandle = IntPtr.Zero;
                    }
                }
                catch (SEHException e)
                {
                    // A native crash surfacing as SEHException is caught here; the attempt counts
                    // as failed, and on the third attempt its error code is put in the thrown
                    // message.
                    FHandle = IntPtr.Zero;
                    if (mTryCount >= 3)
                    {
                        throw new ApplicationException("火云译客登录失败！(" + e.ErrorCode + ")");
                    }
                }
                // Reached only when an attempt failed without breaking out of the loop; the third
                // such failure ends with a generic exception.
                if (mTryCount >= 3)
                {
                    throw new ApplicationException("火云译客登录失败！");
                }

                // Kills the agents found at the start of this attempt so the next attempt starts a
                // fresh one; errors from Kill are ignored.
                foreach(var mProcess in mList) 
                {
                    try
                    {
                        mProcess.Kill();
                    }
                    catch (Exception)
                    {
                    }
                }

                System.Threading.Thread.Sleep(5 * 1000);
            }
        }

		/// <summary>
		/// Returns cached credentials or loads them from huoyunAccount.cfg in BaseDirectory. The
		/// first line is the user name and the second the password, read as UTF-8. A missing file
		/// caches two empty strings.
		/// </summary>
		private void handleUserPassword(out String aUser, out String aPassword)
        {
            aUser = "";
            aPassword = "";

            if (FHandleUserPasswordLoaded)
            {
                aUser = FHandleUser;
                aPassword = FHandlePassword;
                return;
            }

            var mConfigFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "huoyunAccount.cfg");
            if (!File.Exists(mConfigFile))
            {
                FHandleUser = "";
                FHandlePassword = "";
                FHandleUserPasswordLoaded = true;
                aUser = FHandleUser;
                aPassword = FHandlePassword;
                return;
            }

            string[] mText = File.ReadAllLines(mConfigFile, Encoding.UTF8);
            // A file with fewer than two lines yields empty strings without setting the loaded
            // flag, so the file is read again on the next login attempt.
            if (mText.Length < 2)
            {
                return;
            }

            FHandleUser = mText[0];
            FHandlePassword = mText[1];
            FHandleUserPasswordLoaded = true;
            aUser = FHandleUser;
            aPassword = FHandlePassword;
        }

        public void logout()
        {
            if (FHandle != IntPtr.Zero)
            {
            }
        }
        
        /// <summary>
        /// Runs one mixed match of aText against the given term and corpus library id lists and
        /// returns the "data" object of the reply. It returns null when no lists are given, when
        /// both native attempts fail, or when the reply's "result" is false or it has no "data".
        /// Any exception is logged and rethrown as ApplicationException.
        /// </summary>
        public JObject query(String aText, String aTermLibIds, String aCorpusLibIds, int aOrginLang, int aTransLang)
        {
            lock (FLock)
            {
                try
                {   
                    Trace.WriteLine(string.Format("huoyun.query start: {0: yyyyMMdd HHmmss.fff}", DateTime.Now));
                    
                    handleDll();

                    handleLogin(false);

                    // Match pattern per the native signature: 3 matches both kinds, 1 only terms,
                    // 2 only corpus. For example, term ids "98,99" with empty corpus ids selects
                    // 1.
                    int mMatchPattern = 3;

                    // This check comes after handleDll and handleLogin, so even a call that
                    // returns null here still loads the library and logs in.
                    if (String.IsNullOrEmpty(aTermLibIds) && String.IsNullOrEmpty(aCorpusLibIds))
                    {
                        return null;
                    } 
                    else if (!String.IsNullOrEmpty(aTermLibIds) && String.IsNullOrEmpty(aCorpusLibIds))
                    {
                        mMatchPattern = 1;
                    }
                    else if (String.IsNullOrEmpty(aTermLibIds) && !String.IsNullOrEmpty(aCorpusLibIds))
                    {
                        mMatchPattern = 2;
                    }

                    StringBuilder mRetData = new StringBuilder(1048576);

                    // Fills the builder with 1048576 null characters so the marshaler hands the
                    // native side a buffer of that size; on return the text is read back up to the
                    // first null.
                    mRetData.Append('\0', 1048576);

                    // The fixed 85 is the similarity threshold for corpus matches.
                    var mOk = FGeneralMatchFunc(FHandle, aTermLibIds ?? "", aCorpusLibIds ?? "", aText ?? "", aOrginLang, aTransLang, 85, mMatchPattern, mRetData);
                    // A false result is taken as a lost session: the login is forced, and the same
                    // call is tried once more with the new handle.
                    if (!mOk)
                    {
                        // Retry
                        handleLogin(true);
                        if (!FGeneralMatchFunc(FHandle, aTermLibIds ?? "", aCorpusLibIds ?? "", aText ?? "", aOrginLang, aTransLang, 85, mMatchPattern, mRetData))
                        {
                            return null;
                        }
                    }

                    // Invalid JSON throws here and is turned into ApplicationException by the
                    // catch below.
                    JObject mRoot = JObject.Parse(mRetData.ToString());
                    if (!(bool)utils.TJsonUtils.jsonDefaultValue(mRoot, "result", false))
                    {
                        return null;
                    }

                    JObject mData = (JObject)utils.TJsonUtils.jsonDefaultValue(mRoot, "data", null);
                    if (mData == null)
                    {
                        return null;
                    };

                    return mData;
                }
                catch (System.Exception e)
                {
                    Trace.WriteLine(string.Format("huoyun.query error: {0}", e));
                    throw new ApplicationException("火云译客异常！");
                }
                finally 
                {
                    Trace.WriteLine(String.Format("huoyun.query end: {0: yyyyMMdd HHmmss.fff}", DateTime.Now));
                }
            }
        }
        
        /// <summary>
        /// Returns the library list for one language pair, or null when both native attempts fail,
        /// when "result" is false, or when there is no "data" array. The customer argument is
        /// always empty.
        /// </summary>
        public JArray queryLibList(int aOrginLang, int aTransLang)
        {
            lock (FLock)
            {
                try
                {
                    handleDll();

                    handleLogin(false);

                    StringBuilder mRetData = new StringBuilder(1048576);
                    mRetData.Append('\0', 1048576);

                    // A false result is retried once after a forced login, as in query.
                    var mOk = FGetLibListFunc(FHandle, "", aOrginLang, aTransLang, mRetData);
                    if (!mOk)
                    {
                        // Retry
                        handleLogin(true);
                        if (!FGetLibListFunc(FHandle, "", aOrginLang, aTransLang, mRetData))
                        {
                            return null;
                        }
                    };

                    JObject mRoot = JObject.Parse(mRetData.ToString());
                    if (!(bool)utils.TJsonUtils.jsonDefaultValue(mRoot, "result", false))
                    {
                        return null;
                    }

                    var mDataAll = (JArray)utils.TJsonUtils.jsonDefaultValue(mRoot, "data", null);
                    if (mDataAll == null)
                    {
                        return null;
                    }

                    // Walks the array backwards so that removing an entry never shifts an index
                    // still to be visited. Entries whose language ids differ from the request are
                    // removed; for example, with a request of 1 to 2, an entry for 1 to 3 is
                    // dropped. A missing id reads as 0.
                    for (int i = mDataAll.Count; --i >= 0;)
                    {
                        var mOrginLang = (int)utils.TJsonUtils.jsonDefaultValue(mDataAll[i] as JObject, "source_language_id", 0);
                        var mTransLang = (int)utils.TJsonUtils.jsonDefaultValue(mDataAll[i] as JObject, "target_language_id", 0);
                        if (mOrginLang != aOrginLang || mTransLang != aTransLang)
                        {
                            mDataAll[i].Remove();
                        }
                    }

                    return mDataAll;
                }
                catch (System.Exception)
                {
                    throw new ApplicationException("火云译客异常！");
                }
            }
        }
        
        /// <summary>
        /// Creates a library and returns its id. Every failure, including a zero id from the native
        /// call, is logged and returns 0 instead of throwing.
        /// </summary>
        public int createCorpusLib(String aName, String aClientName, String aMemoName, int aOrginLang, int aTransLang)
        {
            lock (FLock)
            {
                try
                {
                    handleDll();

                    handleLogin(false);

                    Trace.WriteLine(String.Format("createCorpusLib start: {0: yyyyMMdd HHmmss.fff}", DateTime.Now));

                    // Library type 2 is also used when adding corpus entries; syncLib and the
                    // status calls pass 2 for non-term libraries.
                    const int os_xms = 2;
                    int mLibId = FAddLibFunc(FHandle, aName ?? "", os_xms, aOrginLang, aTransLang, aClientName ?? "", aMemoName ?? "");

                    // The native call reports failure as id 0. The exception thrown here is caught
                    // by the catch below, so the caller sees 0.
                    if (mLibId == 0)
                    {
                        throw new ApplicationException("火云译客创建语料库失败！");
                    }

                    Trace.WriteLine(String.Format("createCorpusLib  end : {0: yyyyMMdd HHmmss.fff}", DateTime.Now));

                    return mLibId;
                }
                catch (System.Exception e)
                {
                    Trace.WriteLine(String.Format("createCorpusLib exception : {0: yyyyMMdd HHmmss.fff}, {1}", DateTime.Now, e));

                    return 0;
                }

            }
        }
        
        /// <summary>
        /// Adds sentence pairs to a library, first creating the library when aLibId is 0. It
        /// returns the result of the batch add, and returns true without a native call when there
        /// are no pairs. Failures are logged and rethrown as ApplicationException.
        /// </summary>
        public bool addCorpusLib(int aLibId, String aName, String aClientName, String aMemoName, int aOrginLang, int aTransLang, List<string> aSentences)
        {
            lock (FLock)
            {
                try
                {
                    handleDll();

                    handleLogin(false);

                    JArray mTexts = new JArray();
                    // aSentences alternates original and translation, so i steps by 2.
                    // ["a","A","b","B"] becomes [{"src":"a","tgt":"A"},{"src":"b","tgt":"B"}].
                    // With an odd count, the last read raises ArgumentOutOfRangeException, which
                    // the catch turns into ApplicationException.
                    for (int i = 0, m = aSentences.Count; i < m; i++, i++)
                    {
                        JObject mText = new JObject();
                        mText.Add("src", aSentences[i]);
                        mText.Add("tgt", aSentences[i + 1]);
                        mTexts.Add(mText);
                    }

                    Trace.WriteLine(String.Format("addTermCorpus start: {0: yyyyMMdd HHmmss.fff}", DateTime.Now));

                    const int os_xms = 2;
                    int mLibId;
                    // Id 0 means no library yet, so one is created with the given name and
                    // languages; any other id is used as given.
                    if (aLibId == 0)
                    {
                        mLibId = FAddLibFunc(FHandle, aName, os_xms, aOrginLang, aTransLang, aClientName ?? "", aMemoName ?? "");
                    }
                    else
                    {
                        mLibId = aLibId;
                    }


                    if (mLibId == 0)
                    {
                        throw new ApplicationException("火云译客添加库失败！");
                    }

                    bool mRet;
                    // The pairs go to the native side as one JSON array string.
                    if (mTexts.Count > 0)
                    {
                        mRet = FBatchAddCorpusFunc(FHandle, mLibId, os_xms, mTexts.ToString());
                    }
                    else
                    {
                        mRet = true;
                    }

                    Trace.WriteLine(String.Format("addTermCorpus  end : {0: yyyyMMdd HHmmss.fff}", DateTime.Now));

                    return mRet;
                }
                catch (System.Exception e)
                {
                    Trace.WriteLine(String.Format("addTermCorpus exception : {0: yyyyMMdd HHmmss.fff}, {1}", DateTime.Now, e));
                    throw new ApplicationException("火云译客异常！");
                }
            }
        }
        
    
        /// <summary>
        /// Starts a native sync of one library; type 1 is used for term libraries and 2 otherwise.
        /// A null or non-numeric id fails in int.Parse and is rethrown as ApplicationException.
        /// </summary>
        public void syncLib(String aLibId, Boolean aIsTerm)
        {
            lock (FLock)
            {
                try
                {   
                    handleDll();

                    handleLogin(false);

                    // Surrounding spaces are trimmed; a null id becomes an empty string, which
                    // int.Parse rejects.
                    int mLibId = int.Parse(aLibId == null ? String.Empty : aLibId.Trim());

                    Trace.WriteLine(String.Format("syncLib start: {0: yyyyMMdd HHmmss.fff}", DateTime.Now));

                    FDoSyncFunc(FHandle, mLibId, aIsTerm ? 1 : 2);

                    Trace.WriteLine(String.Format("syncLib  end : {0: yyyyMMdd HHmmss.fff}", DateTime.Now));
                }
                catch (System.Exception e)
                {
                    Trace.WriteLine(String.Format("syncLib exception : {0: yyyyMMdd HHmmss.fff}, {1}", DateTime.Now, e));
                    throw new ApplicationException("火云译客异常！");
                }
            }
        }
        
    
        /// <summary>
        /// Reports the sync progress of one library through the two counts and returns the native
        /// success flag.
        /// </summary>
        public Boolean libSyncState(String aLibId, Boolean aIsTerm, out int aLocalCount, out int aServerCount)
        {
            // The counts are set before the lock, so a failure before the native call leaves them
            // at 0.
            aLocalCount = 0;
            aServerCount = 0;

            lock (FLock)
            {
                try
                {
                    handleDll();

                    handleLogin(false);

                    int mLibId = int.Parse(aLibId);

                    Trace.WriteLine(String.Format("libSyncState start: {0: yyyyMMdd HHmmss.fff}", DateTime.Now));

                    bool mRet = FCheckLibStatusFunc(FHandle, mLibId, aIsTerm ? 1 : 2, out aLocalCount, out aServerCount);

                    Trace.WriteLine(String.Format("libSyncState  end (mLibId: {1}; aIsTerm: {2}; aLocalCount : {3}; aServerCount: {4}): {0: yyyyMMdd HHmmss.fff}", DateTime.Now, mLibId, aIsTerm, aLocalCount, aServerCount));
                    return mRet;
                }
                catch (System.Exception e)
                {
                    Trace.WriteLine(String.Format("libSyncState exception : {0: yyyyMMdd HHmmss.fff}, {1}", DateTime.Now, e));
                    throw new ApplicationException("火云译客异常！");
                }
            }
        }
    
        /// <summary>
        /// Returns true only when the native local status is at least 1 and the library's index is
        /// finished; aLocalCount receives the local count, and the total count is discarded.
        /// </summary>
        public Boolean libLocalSyncState(String aLibId, Boolean aIsTerm, out int aLocalCount)
        {
            aLocalCount = 0;
            int mTotalCount = 0;

            lock (FLock)
            {
                try
                {
                    handleDll();

                    handleLogin(false);

                    int mLibId = int.Parse(aLibId);

                    Trace.WriteLine(String.Format("libLocalSyncState start: {0: yyyyMMdd HHmmss.fff}", DateTime.Now));

                    float mRet1 = FCheckLocalLibStatusFunc(FHandle, mLibId, aIsTerm ? 1 : 2, out aLocalCount, out mTotalCount);

                    Trace.WriteLine(String.Format("libLocalSyncState  end (mLibId: {1}; aIsTerm: {2}; aLocalCount : {3}): {0: yyyyMMdd HHmmss.fff}", DateTime.Now, mLibId, aIsTerm, aLocalCount));


                    // A value below 1, for example 0.5, returns false at once without calling
                    // IsIndexFinished.
                    if (mRet1 < 1)
                    {
                        return false;
                    }

                    Trace.WriteLine(String.Format("isIndexFinished 2 start: {0: yyyyMMdd HHmmss.fff}", DateTime.Now));

                    bool mRet2 = FIsIndexFinishedFunc(FHandle, mLibId);

                    Trace.WriteLine(String.Format("isIndexFinished 2 end (mRet2 {1}) : {0: yyyyMMdd HHmmss.fff}", DateTime.Now, mRet2));

                    return mRet2;
                }
                catch (System.Exception e)
                {
                    Trace.WriteLine(String.Format("libLocalSyncState exception : {0: yyyyMMdd HHmmss.fff}, {1}", DateTime.Now, e));
                    throw new ApplicationException("火云译客异常！");
                }
            }
        }
        
        /// <summary>
        /// Asks the native side to run its sync; the returned flag is not checked.
        /// </summary>
        public void triggerSync()
        {
            lock (FLock)
            {
                try
                {
                    handleDll();

                    handleLogin(false);

                    FCallSyncFunc(FHandle);
                }
                catch (System.Exception e)
                {
                    Trace.WriteLine(String.Format("triggerSync exception : {0: yyyyMMdd HHmmss.fff}, {1}", DateTime.Now, e));
                    throw new ApplicationException("火云译客异常！");
                }
            }
        }

        /// <summary>
        /// Only loads the library and makes sure a session is logged in, so a caller can do this
        /// before the first real request.
        /// </summary>
        public void handleAll()
        {
            lock (FLock)
            {
                try
                {
                    handleDll();

                    handleLogin(false);
                }
                catch (System.Exception e)
                {
                    Trace.WriteLine(String.Format("triggerSync exception : {0: yyyyMMdd HHmmss.fff}, {1}", DateTime.Now, e));
                    throw new ApplicationException("火云译客异常！");
                }
            }
        }

        /// <summary>
        /// Replaces the stored credentials and forces a new login with them. It returns false on
        /// any failure, but the new credentials stay stored for later logins.
        /// </summary>
        public bool relogin(String aName, String aPassword)
        {
            lock (FLock)
            {
                try
                {
                    FHandleUser = aName;
                    FHandlePassword = aPassword;
                    FHandleUserPasswordLoaded = true;

                    handleDll();

                    handleLogin(true);

                    return true;
                }
                catch (System.Exception e)
                {
                    Trace.WriteLine(String.Format("triggerSync exception : {0: yyyyMMdd HHmmss.fff}, {1}", DateTime.Now, e));
                    return false;
                }
            }
        }
        
        delegate int TAddLib(// 添加 语料库。返回 值 == 库 ID
                             IntPtr handle, // 句柄
                             [MarshalAs(UnmanagedType.LPWStr)] string lib_name, // 库名
                             int lib_type, // 库类型
                             int src_lang_id, // 原文 语种
                             int tgt_lang_id, // 译文 语种
                             [MarshalAs(UnmanagedType.LPWStr)] string lib_category, // 分类
                             [MarshalAs(UnmanagedType.LPWStr)] string lib_explain);  // 说明
        delegate bool TBatchAddCorpus(// 批量 添加 语料。返回 值 == 成功或失败
                                      IntPtr handle, // 句柄
                                      int lib_id, // 库 ID
                                      int lib_type, // 库类型
                                      [MarshalAs(UnmanagedType.LPWStr)] string text);// JSON String
        /// <summary>
        /// Returns a flag that triggerSync does not use.
        /// </summary>
        delegate bool TCallSync(
                                IntPtr handle);
        delegate bool TCheckLibStatus(//  检测 库 的 同步 状态。返回 值 == 成功或失败
                                      IntPtr handle, // 句柄
                                      int lib_id, // 库 ID
                                      int lib_type, // 库类型
                                      out int count, // 当前 已 同步 条数
                                      out int total_count); // 总共 应该 同步 条数
        /// <summary>
        /// Same arguments as TCheckLibStatus; the float result is compared against 1 in
        /// libLocalSyncState.
        /// </summary>
        delegate float TCheckLocalLibStatus(
                                            IntPtr handle,
                                            int lib_id,
                                            int lib_type,
                                            out int count,
                                            out int total_count);
        delegate void TDoSync(//  同步 库。返回 值 == void
                              IntPtr handle, // 句柄
                              int lib_id, // 库 ID
                              int lib_type);// 库类型
        /// <summary>
        /// No UnmanagedFunctionPointer attribute is set on these delegates, so they use the default
        /// Winapi calling convention, and bool results are marshaled as 4-byte Win32 BOOL values.
        /// </summary>
        delegate bool TGeneralMatch(// 混合 匹配 语料库。返回 值 == 成功或失败
                                    IntPtr handle, // 句柄
                                    [MarshalAs(UnmanagedType.LPWStr)] string term_libs,// 术语 库列表，如： “98,99,199”
                                    [MarshalAs(UnmanagedType.LPWStr)] string corpus_libs,// 语料 库列表，如： “98,99,199”
                                    [MarshalAs(UnmanagedType.LPWStr)] string text,// 匹配的 文本
                                    int src_lang_id,// 源文 语种
                                    int tgt_lang_id,// 译文 语种
                                    int match_rate,// 语料库 匹配 相似度 门限
                                    int match_pattern, // 语料库 匹配 模式（ // 混合 匹配:=3,// 只 匹配 术语:=1,// 只 匹配 非术语:=2）
                                    [MarshalAs(UnmanagedType.LPWStr)] StringBuilder ret_data); // 返回 数据（ JSON String）
        delegate bool TGetLibList(// 获取 所有 语料库 json 数据。返回 值 == 成功或失败
                                  IntPtr handle,  // 句柄
                                  [MarshalAs(UnmanagedType.LPWStr)] string customer,// 客户 名称（ 仅获取空字符串）
                                  int src_lang_id, // 原文 语种
                                  int tgt_lang_id, // 译文 语种
                                  [MarshalAs(UnmanagedType.LPWStr)] StringBuilder infos); // 返回 数据（ JSON String）

        delegate IntPtr TInitial(// 初始化 DLL。返回 句柄
                                 [MarshalAs(UnmanagedType.LPWStr)]string dir_path); // DLL 目录
        /// <summary>
        /// Used by libLocalSyncState after the local status check passes.
        /// </summary>
        delegate bool TIsIndexFinished(
                                       IntPtr handle,
                                       int lib_id);
        delegate bool TLogin(// 登录 系统。返回 值 == 成功或失败
                             IntPtr handle, // 句柄
                             [MarshalAs(UnmanagedType.LPWStr)] string user_name, // 用户 名
                             [MarshalAs(UnmanagedType.LPWStr)] string pass_word); // 密码
    }
}
