/*
 * Keeps a singleton registry that maps draft file extensions to a MIME type and a worker class,
 * and creates the matching TDraftDocumentWorker for a given extension. Each regedit call appends a
 * flat triple of lowercase extension, MIME type and class full name to FExtMimeList.
 * regeditMimeType and regeditClass fill the lookup tables for display names and factory delegates.
 * The static constructor creates the instance, runs the two registration routines and then caches
 * the default filter string, so registration has to finish before that cache is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace valdavia.draft_preprocess.business.draft.document
{
    internal sealed class TSupportDraftFileFormat
    {
        /// <summary>
        /// Each registration takes three consecutive slots in FExtMimeList, with the MIME type at
        /// offset 1 and the class full name at offset 2.
        /// </summary>
        private const int RECORD_SIZE = 3;
        private const int TYPE_NAME_OFFSET = 2;

        /// <summary>
        /// Holds the cached result of supportString(null). It is set only once, so triples
        /// registered after the static constructor do not appear in the default string.
        /// </summary>
        private string FDefaultSupportString;
        private static readonly TSupportDraftFileFormat FInstance;

        static TSupportDraftFileFormat()
        {
            FInstance = new TSupportDraftFileFormat();
            TAsposeExcelDraftWorker_SupportDraftFileFormat.regedit();
            TAsposeWordDraftWorker_SupportDraftFileFormat.regedit();

            FInstance.supportString(null);
        }

        private Dictionary<string, string> FMimeTypeMap = new Dictionary<string, string>();

        private Dictionary<string, Func<int, TDraftDocumentWorker>> FClassTypeMap = new Dictionary<string, Func<int, TDraftDocumentWorker>>();

        private List<string> FExtMimeList = new List<string>();

        private TSupportDraftFileFormat()
        {
        }

        public static TSupportDraftFileFormat instance()
        {
            return FInstance;
        }

        public void regeditMimeType(string aMimeType, string aCnName)
        {
            FMimeTypeMap[aMimeType] = aCnName;
        }

        public void regeditClass(Type aClassType, Func<int, TDraftDocumentWorker> aCreateFunc)
        {
            // Keyed by full type name to match the third slot of each triple, so registering the
            // same class again replaces the earlier factory.
            FClassTypeMap[aClassType.FullName] = aCreateFunc;
        }

        public void regedit(string aExtension, string aMimeType, Type aClassType)
        {
            // Extensions are stored in lowercase, and indexOfExt also lowercases its input, so
            // lookups ignore case. The MIME type and class name are kept as given.
            FExtMimeList.Add(aExtension.ToLower());
            FExtMimeList.Add(aMimeType);
            FExtMimeList.Add(aClassType.FullName);
        }

        public bool isSupport(string aExtension)
        {
            return indexOfExt(aExtension) >= 0;
        }

        public TDraftDocumentWorker createDraftDocumentWorker(string aExtension, int aLang)
        {
            int i = indexOfExt(aExtension);
            if (i == -1)
            {
                throw new ApplicationException("不支持的文档格式（'" + aExtension + "'）");
            }

            // typeName must have been registered through regeditClass, or the dictionary lookup
            // throws KeyNotFoundException.
            string typeName = FExtMimeList[i + TYPE_NAME_OFFSET];

            return FClassTypeMap[typeName](aLang);
        }

        private int indexOfExt(string aExtension)
        {
            if (string.IsNullOrEmpty(aExtension))
            {
                return -1;
            }

            // One leading dot is removed and the rest is lowercased, so ".DOCX" and "docx" both
            // match a triple stored as "docx". The scan steps three slots at a time and returns
            // the first match, so a duplicated extension resolves to its earliest registration.
            if (aExtension.StartsWith("."))
            {
                aExtension = aExtension.Substring(1);
            }
            aExtension = aExtension.ToLower();

            for (int i = 0, I = FExtMimeList.Count; i < I; i +=RECORD_SIZE)
            {
                if (FExtMimeList[i] == aExtension)
                {
                    return i;
                }
            }

            return -1;
        }
        
        public string supportString(Type aClassType)
        {
            if (aClassType == null && FDefaultSupportString != null)
            {
                return FDefaultSupportString;
            }

            // With no class given, every triple is included; otherwise only the triples whose
            // class name matches. Slot 0 of mimeTypeList, keyed by the empty string, gathers every
            // included extension for the combined entry, and each new MIME type is added once, in
            // first-seen order.
            string className = aClassType != null ? aClassType.FullName : string.Empty;
            List<string> mimeTypeList = new List<string>();
            Dictionary<string, List<string>> mimeTypeExtListMap = new Dictionary<string, List<string>>();
            mimeTypeExtListMap.Add(string.Empty, new List<string>());
            mimeTypeList.Add(string.Empty);
            for (int i = 0, I = FExtMimeList.Count; i < I; i += RECORD_SIZE)
            {
                string ext = "*." + FExtMimeList[i];
                string mimeType = FExtMimeList[i + 1];
                string typeName = FExtMimeList[i + TYPE_NAME_OFFSET];
                if (string.IsNullOrEmpty(className) || className == typeName)
                {
                    mimeTypeExtListMap[string.Empty].Add(ext);
                    if (!mimeTypeExtListMap.ContainsKey(mimeType))
                    {
                        mimeTypeExtListMap.Add(mimeType, new List<string>());
                        mimeTypeList.Add(mimeType);
                    }
                    mimeTypeExtListMap[mimeType].Add(ext);
                }
            }

            StringBuilder result = new StringBuilder();
            HashSet<string> existExt = new HashSet<string>();
            for (int i = 0, I = mimeTypeList.Count; i < I; i++)
            {
                // When there is exactly one MIME type, the combined entry would repeat that type's
                // group, so it is skipped.
                if (i == 0 && mimeTypeList.Count == 2)
                {
                    continue;
                }

                string mimeType = mimeTypeList[i];
                string cnName;
                if (i == 0)
                {
                    cnName = "全部";
                }
                else
                {
                    // Every MIME type used in a triple must be registered through regeditMimeType,
                    // or this lookup throws.
                    cnName = FMimeTypeMap[mimeType];
                }

                List<string> extList = mimeTypeExtListMap[mimeType];
                // A group entry, with its patterns joined by ';' and duplicates removed, is
                // written only when the list holds more than one extension. Example: with no
                // class, xls and xlsx under MIME A named N plus doc under MIME B named M give
                // "<combined>(*.xls;*.xlsx;*.doc)|*.xls;*.xlsx;*.doc|N(*.xls;*.xlsx)|*.xls;*.xlsx|N(*.xls)|*.xls|N(*.xlsx)|*.xlsx|M(*.doc)|*.doc".
                if (extList.Count > 1)
                {
                    string extString = string.Empty;
                    existExt.Clear();
                    for (int j = 0, J = extList.Count; j < J; j++)
                    {
                        string ext = extList[j];
                        if (existExt.Contains(ext))
                        {
                            continue;
                        }
                        if (extString != string.Empty)
                        {
                            extString += ";";
                        }
                        extString += ext;
                        existExt.Add(ext);
                    }
                    if (result.Length > 0)
                    {
                        result.Append('|');
                    }
                    result.Append(cnName);
                    result.Append('(').Append(extString).Append(')');
                    result.Append('|');
                    result.Append(extString);
                }

                // For each real MIME type, every distinct extension also gets its own description
                // and pattern pair after the group.
                if (i > 0)
                {
                    existExt.Clear();
                    for (int j = 0, J = extList.Count; j < J; j++)
                    {
                        string ext = extList[j];
                        if (existExt.Contains(ext))
                        {
                            continue;
                        }
                        existExt.Add(ext);

                        if (result.Length > 0)
                        {
                            result.Append('|');
                        }
                        result.Append(cnName);
                        result.Append('(').Append(ext).Append(')');
                        result.Append('|');
                        result.Append(ext);
                    }
                }
            }

            // Only the unfiltered result is cached.
            if (aClassType == null)
            {
                FDefaultSupportString = result.ToString();
            }

            return result.ToString();
        }
    }
}
