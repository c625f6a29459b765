using valdavia.draft_preprocess.src.business.parser.parameter;
using valdavia.draft_preprocess.business.utils;
using valdavia.draft_preprocess.src.all.business.data;

namespace valdavia.draft_preprocess.business.draft
{
  internal interface TOption
  {
    string asString(string aName, string aDefault);

    bool asBoolean(string aName, bool aDefault);

    int asInt(string aName, int aDefault);
  }
}
