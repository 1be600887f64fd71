/*
 * Parses a space-separated script into a list of talk lines and walks through it by index. Load
 * turns each row into a spoken, narrated, fork, quest or finish line, and resolves branch labels
 * into jump targets on the most recent fork. AddLine swaps name placeholders for colored names and
 * records where those tags sit. During play, Line is the current entry, OnLineDone moves onto a
 * following fork, CommitAnswer stores the choice and Step asks the current line for the next
 * index.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Tavern.Popup
{
    public class Talk
    {
        public List<ITalkLine> Lines;
        private int idx;
        private static class Keyword
        {
            public const string say = "<";
            public const string think = "(";
            public const string fork = "fork";
            public const string branch = "branch";
            public const string quest = "quest";
        }

        public static string NameOpenTag = $"<color=#4A90E2FF>";
        public static string NameCloseTag = $"</color>";

        public ITalkLine Line
        {
            get
            {
                return Lines[idx];
            }
        }

        public bool End
        {
            get
            {
                // True on the last line or when the next line is a FinishTalkLine, which is how
                // each branch body is cut off before the next branch begins.
                return idx >= Lines.Count - 1 || Lines[idx + 1].Type == TalkLineType.Finish;
            }
        }

        public int Index
        {
            get
            {
                return idx;
            }
        }

        private string[] heroName;

        private Dictionary<string, string> rivalName;

        public void Load(string[] raw, string[] heroName, Dictionary<string, string> rivalName)
        {
            this.heroName = heroName;
            this.rivalName = rivalName;
            // Empty columns from repeated spaces and rows with no columns are dropped, so every
            // remaining row has at least its op column.
            var cols = raw
                .Select(row => row.Split(' ').Where(col => col.Length > 0).ToArray())
                .Where(e => e.Length > 0).ToArray();

            Lines = new List<ITalkLine>();
            ForkTalkLine forkLine = null;

            for (int i = 0; i < cols.Length; i++)
            {
                var col = cols[i];
                // Built lazily so only c and r rows, which carry a second column, read col[1]. A <
                // marker wraps col[2] as speech and a ( marker wraps it as thought; otherwise
                // col[1] itself is the text.
                Func<string> message = delegate
                {
                    var message1 = col[1];
                    if (col[1].Equals(Keyword.say)) message1 =
                            $"「{col[2]}」";

                    else if (col[1].Equals(Keyword.think)) message1 =
                            $"（{col[2]}）";

                    return message1;
                };
                var op = col[0];
                if (op.Equals(Keyword.fork))
                {
                    forkLine = new ForkTalkLine(TalkLineType.Advice);
                    var count = 0;
                    var ans = new List<string>();
                    // Rows after fork, up to the first branch row, are the answer texts; i is then
                    // advanced past them, so the branch0 row is the next one parsed.
                    while (!cols[i + count + 1][0].StartsWith(Keyword.branch))
                    {
                        ans.Add(cols[i + count + 1][0]);
                        count++;
                    }
                    forkLine.Answer = ans.ToArray();
                    forkLine.JumpTo = new int[count];
                    Lines.Add(forkLine);
                    i = i + count;
                }
                else if (op.Equals(Keyword.quest))
                {
                    forkLine = new ForkTalkLine(TalkLineType.Quest);
                    // A quest fork always has two jump targets.
                    forkLine.JumpTo = new int[2];
                    Lines.Add(forkLine);
                }
                else if (op.StartsWith(Keyword.branch))
                {
                    var idx = int.Parse(op.Substring(Keyword.branch.Length));
                    if (idx > 0)
                    {
                        // Each branch after branch0 first closes the previous branch with a
                        // FinishTalkLine, so that body never runs on into the next one.
                        Lines.Add(new FinishTalkLine());
                    }
                    // The target is the index the next added line will take; branch labels always
                    // refer to the most recent fork or quest.
                    forkLine.JumpTo[idx] = Lines.Count;
                }
                else if (op.StartsWith("c"))
                {
                    // The character after c is a single-digit hero ID, so c3 speaks as hero 3.
                    AddLine(message(), int.Parse(op.Substring(1, 1)));
                }
                else if (op.StartsWith("r"))
                {
                    // For r rows, the character after r is the rival key, and the hero ID is 0.
                    AddLine(message(), 0, op.Substring(1, 1));
                }
                else
                {
                    // Any other op is narration with hero ID -1, which TalkerGO shows without a
                    // name or icon.
                    AddLine(op);
                }
            }

            idx = 0;
        }

        public void OnLineDone()
        {
            if (End)
            {
                return;
            }
            // A fork or quest right after the current line becomes current without a Step, so its
            // answers can be shown; any other next line waits for Step.
            if (Lines[idx + 1].Type == TalkLineType.Advice)
            {
                idx += 1;
            }
            else if (Lines[idx + 1].Type == TalkLineType.Quest)
            {
                idx += 1;
            }
        }

        public void Step()
        {
            // Default lines return idx + 1, forks return the jump target for the chosen answer,
            // and finish lines return idx unchanged.
            idx = Line.Step(idx);
        }

        /// <summary>
        /// Only valid while the current line is a ForkTalkLine; setting SelectedIdx turns its
        /// CanStep true and picks the JumpTo entry Step will use.
        /// </summary>
        public void CommitAnswer(int answerIdx)
        {
            ((ForkTalkLine)Line).SelectedIdx = answerIdx;
        }

        public void AddLine(string text, int heroID = -1, string rivalID = "")
        {
            for(int i = 0; i < heroName.Length; i++)
            {
                // @cN becomes hero N's name in color tags; @r followed by a rival key becomes that
                // rival's name.
                text = text.Replace($"@c{i}", $"{NameOpenTag}{heroName[i]}{NameCloseTag}");
            }

            foreach(var kv in rivalName)
            {
                text = text.Replace($"@r{kv.Key}", $"{NameOpenTag}{kv.Value}{NameCloseTag}");
            }
            var list = new List<TagAt>();
            int start = 0;
            // Records the span of every colored name; with the name Ann at the start, OpenLT is 0,
            // OpneGT 17, CloseLT 20 and CloseGT 28. The search resumes from the close tag.
            while(true)
            {
                int open = text.IndexOf(NameOpenTag, start);
                if(open == -1)
                {
                    break;
                }
                int close = text.IndexOf(NameCloseTag, open);
                list.Add(new TagAt
                {
                    OpenLT = open,
                    OpneGT = open + NameOpenTag.Length,
                    CloseLT = close,
                    CloseGT = close + NameCloseTag.Length
                });
                start = close;
            }

            Lines.Add(new DefaultTalkLine(text, heroID, rivalID, list.ToArray()));
        }
    }

    public class DefaultTalkLine: ITalkLine
    {
        public TalkLineType Type
        {
            get
            {
                return TalkLineType.Default;
            }
        }

        public string Text { get; set; }

        public int HeroID { get; set; }

        public string RivalID { get; set; }

        public bool CanStep
        {
            get
            {
                return true;
            }
        }

        public DefaultTalkLine(string text, int heroID, string rivalID, TagAt[] tagAt)
        {
            this.Text = text;
            this.HeroID = heroID;
            this.RivalID = rivalID;
            this.TagAt = tagAt;
        }

        public int Step(int now)
        {
            return now + 1;
        }

        public TagAt[] TagAt { get; set; }
    }

    public class ForkTalkLine : ITalkLine
    {
        public string[] Answer;
        public int[] JumpTo;
        /// <summary>
        /// -1 means no answer has been chosen yet, which keeps CanStep false.
        /// </summary>
        public int SelectedIdx;

        public ForkTalkLine(TalkLineType type)
        {
            Type = type;
            SelectedIdx = -1;
        }

        public TalkLineType Type { get; set; }

        public string Text
        {
            get
            {
                return string.Empty;
            }
        }

        public int HeroID
        {
            get
            {
                return -1;
            }
        }

        public string RivalID
        {
            get
            {
                return string.Empty;
            }
        }

        public bool CanStep
        {
            get
            {
                return SelectedIdx != -1;
            }
        }

        public int Step(int now)
        {
            return JumpTo[SelectedIdx];
        }

        public TagAt[] TagAt { get { return new TagAt[] { }; } }
    }

    public class FinishTalkLine: ITalkLine
    {
        public TalkLineType Type
        {
            get
            {
                return TalkLineType.Finish;
            }
        }

        public string Text
        {
            get
            {
                return string.Empty;
            }
        }

        public int HeroID
        {
            get
            {
                return -1;
            }
        }

        public string RivalID
        {
            get
            {
                return string.Empty;
            }
        }

        public bool CanStep
        {
            get
            {
                return false;
            }
        }

        public FinishTalkLine()
        {
        }

        public int Step(int now)
        {
            return now;
        }

        public TagAt[] TagAt { get { return new TagAt[] { }; } }
    }
}
