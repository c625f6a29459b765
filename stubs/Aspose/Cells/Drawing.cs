// Stand-in for Aspose.Cells, written for this project (this is not Aspose's code).
// TextBox (a shape with a text body in a sheet's drawing) and Chart (its title), read and
// written as DrawingML paragraphs through DocumentFormat.OpenXml.
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml;
using A = DocumentFormat.OpenXml.Drawing;
using C = DocumentFormat.OpenXml.Drawing.Charts;
using Xdr = DocumentFormat.OpenXml.Drawing.Spreadsheet;

namespace Aspose.Cells
{
    // The text of a DrawingML text body (xdr:txBody, c:rich): its a:p, one a line.
    internal static class TRichText
    {
        internal static string Get(OpenXmlCompositeElement aBody)
        {
            return string.Join("\n", aBody.Elements<A.Paragraph>().Select(aParagraph => string.Concat(
                aParagraph.ChildElements.Select(aChild => aChild is A.Break ? "\n" : aChild.GetFirstChild<A.Text>()?.Text))));
        }

        // Replaces the paragraphs with one a line, in the first paragraph's and run's formatting.
        internal static void Set(OpenXmlCompositeElement aBody, string aText)
        {
            List<A.Paragraph> mOld = aBody.Elements<A.Paragraph>().ToList();
            A.Paragraph mFirst = mOld.FirstOrDefault();
            A.ParagraphProperties mParagraphProps = mFirst?.ParagraphProperties;
            A.RunProperties mRunProps = mOld.SelectMany(aParagraph => aParagraph.Elements<A.Run>())
                .Select(aRun => aRun.RunProperties).FirstOrDefault(aProps => aProps != null);
            A.EndParagraphRunProperties mEndProps = mFirst?.GetFirstChild<A.EndParagraphRunProperties>();
            foreach (A.Paragraph mParagraph in mOld)
                mParagraph.Remove();
            foreach (string mLine in (aText ?? "").Replace("\r\n", "\n").Split('\n', '\r', '\v'))
            {
                A.Paragraph mParagraph = new A.Paragraph();
                if (mParagraphProps != null)
                    mParagraph.AppendChild(mParagraphProps.CloneNode(true));
                if (mLine.Length > 0)
                {
                    A.Run mRun = new A.Run();
                    if (mRunProps != null)
                        mRun.AppendChild(mRunProps.CloneNode(true));
                    mRun.AppendChild(new A.Text(mLine));
                    mParagraph.AppendChild(mRun);
                }
                if (mEndProps != null)
                    mParagraph.AppendChild(mEndProps.CloneNode(true));
                aBody.AppendChild(mParagraph);
            }
        }

        internal static string GetFont(OpenXmlCompositeElement aBody)
        {
            return aBody.Descendants<A.RunProperties>().Select(aProps => aProps.GetFirstChild<A.LatinFont>()?.Typeface?.Value)
                .FirstOrDefault(aName => aName != null);
        }

        // Sets a:latin and a:ea of every run and paragraph end to aName.
        internal static void SetFont(OpenXmlCompositeElement aBody, string aName)
        {
            foreach (A.Run mRun in aBody.Descendants<A.Run>().Where(aRun => aRun.RunProperties == null).ToList())
                mRun.RunProperties = new A.RunProperties();
            foreach (A.TextCharacterPropertiesType mProps in aBody.Descendants<A.TextCharacterPropertiesType>()
                .Where(aProps => !(aProps is A.DefaultRunProperties)).ToList())
            {
                mProps.RemoveAllChildren<A.LatinFont>();
                mProps.RemoveAllChildren<A.EastAsianFont>();
                mProps.AddChild(new A.LatinFont { Typeface = aName });
                mProps.AddChild(new A.EastAsianFont { Typeface = aName });
            }
        }
    }
}

namespace Aspose.Cells.Drawing
{
    public class TextBox
    {
        readonly Xdr.TextBody FBody;
        string FFontName;

        internal TextBox(Xdr.TextBody aBody)
        {
            FBody = aBody;
            Font = new Font(TRichText.GetFont(aBody), aName =>
            {
                FFontName = aName;
                TRichText.SetFont(FBody, aName);
            });
        }

        public string Text
        {
            get { return TRichText.Get(FBody); }
            set
            {
                TRichText.Set(FBody, value);
                if (!string.IsNullOrEmpty(FFontName))
                    TRichText.SetFont(FBody, FFontName);
            }
        }

        public Font Font { get; }
    }
}

namespace Aspose.Cells.Charts
{
    public class Chart
    {
        internal Chart(C.Chart aChart)
        {
            Title = new Title(aChart);
        }

        public Title Title { get; }
    }

    // A chart's title: "" when it has none or is made automatically; written as rich text.
    public class Title
    {
        readonly C.Chart FChart;

        internal Title(C.Chart aChart)
        {
            FChart = aChart;
        }

        public string Text
        {
            get
            {
                C.ChartText mText = FChart.Title?.ChartText;
                if (mText?.RichText != null)
                    return TRichText.Get(mText.RichText);
                if (mText?.StringReference != null)
                    return string.Concat(mText.StringReference.Descendants<C.NumericValue>().Select(aValue => aValue.Text));
                return "";
            }
            set
            {
                if (FChart.Title == null)
                {
                    FChart.Title = new C.Title(new C.Overlay { Val = false });
                    FChart.AutoTitleDeleted = new C.AutoTitleDeleted { Val = false };
                }
                C.Title mTitle = FChart.Title;
                if (mTitle.ChartText?.RichText == null)
                    mTitle.ChartText = new C.ChartText(new C.RichText(new A.BodyProperties(), new A.ListStyle(), new A.Paragraph()));
                TRichText.Set(mTitle.ChartText.RichText, value);
            }
        }
    }
}
