/*
 * Reads the session's perf marker file and turns its Begin/End marker lines into a tree of
 * timeline branches and items under one "CLPerfMarker" branch. CreatePerfMarkerBranch looks at the
 * first line. If it equals HEADER, a version line follows, then repeated thread blocks, each
 * handed to ParsePerfMarkerPerThread. Any other first line makes it rewind and hand the whole file
 * to ParsePerfMarker23. Both parsers keep a current parent branch and two parallel stacks: a Begin
 * line descends into a group branch from GetSubBranchHelper and pushes, and an End line pops both
 * stacks into an item and climbs back up.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using AMD.GDTControls.Timeline;
using System.IO;

namespace LorbeVan.CLProfiler
{
    public class CLPerfMarkerParser
    {
        
        /// <summary>
        /// Marker names are single tokens of a space-split line, so this sequence inside a name is
        /// turned back into a real space before the name becomes item text.
        /// </summary>
        public const string SPACE = "&nbsp;";
        public const string PERFMARKEREXT = ".clperfmarker";
        /// <summary>
        /// The first line must equal this exactly to select the threaded format; any other first
        /// line falls back to ParsePerfMarker23.
        /// </summary>
        public const string HEADER = "=====AMD APP Profiler clPerfMarker Output=====";
        
        TraceSession session;

        /// <summary>
        /// session may be null; CreatePerfMarkerBranch then returns without touching the timeline.
        /// </summary>
        public CLPerfMarkerParser(TraceSession session)
        {
            this.session = session;
        }

        /// <summary>
        /// Returns with nothing added when session is null, the file is missing, or the version
        /// line is bad. Any exception while reading is swallowed by the empty catch, and because
        /// the attach step is last inside the try, the branch is then not added.
        /// </summary>
        public void CreatePerfMarkerBranch(TimelineControl parent)
        {
            string perfmarkerpath = String.Empty;

            if (session != null)
            {
                perfmarkerpath = session.PerfMarkerFile;
                
            }
            else
            {
                //no session has been created
                return;
            }


            if (File.Exists(perfmarkerpath))
            {
                string version;

                TimelineBranch markerBranch;

                // The branch is built with parent as owner, but it is only attached through
                // parent.AddBranch at the end, and only if it gained a sub-branch.
                markerBranch = new TimelineBranch(parent);
                markerBranch.Text = "CLPerfMarker";

                //parse the perfmarker file of this session, add to the timeline 

                try
                {
                    using (StreamReader sr = new StreamReader(perfmarkerpath))
                    {


                        string header = sr.ReadLine();


                        if (header == HEADER)
                        {

                            //the line after the header holds the version
                            string versionLine = sr.ReadLine();

                            // A line "key=1.2" splits into two tokens and "1.2" goes to
                            // Session.ParseVersionString; "a=b=c" gives three tokens and ends the
                            // method.
                            string[] versionTokens = versionLine.Split(new char[] { '=' });

                            int major;
                            int minor;

                            if (versionTokens.Length == 2)
                            {
                                version = versionTokens[1];
                                if (Session.ParseVersionString(version, out major, out minor) == false)
                                {
                                    return;
                                }
                            }
                            else
                            {
                                return;
                            }

                            //parse thread by thread
                            while (!sr.EndOfStream)
                            {
                                //The next line is the numeric thread ID
                                string threadId = sr.ReadLine();

                                //add a new TimelineBranch for this thread
                                TimelineBranch perThreadParent = new TimelineBranch(markerBranch);

                                // The thread ID text is shown exactly as read and is never parsed
                                // as a number.
                                perThreadParent.Text = String.Format("Host Thread {0}", threadId);

                                // The block for this thread must be fully consumed here, so that
                                // the next ReadLine in this loop lands on the next thread ID.
                                ParsePerfMarkerPerThread(sr, perThreadParent);

                                markerBranch.AddSubBranch(perThreadParent);

                            }//while !EOF


                        }
                        else
                        {
                            //Seek back to the beginning
                            sr.BaseStream.Position = 0;
                            // StreamReader has already buffered text past the header line, so
                            // resetting BaseStream.Position alone would leave ReadLine returning
                            // the old buffer; discarding it makes reading restart at byte zero.
                            sr.DiscardBufferedData();

                            // The fallback format has no version or thread blocks; group branches
                            // hang directly under markerBranch.
                            ParsePerfMarker23(sr, markerBranch);
                        }


                        

                        if (markerBranch != null)
                        {
                            // In the threaded format, every thread block adds a sub-branch even if
                            // it held no markers. In the fallback format, only Begin lines create
                            // sub-branches.
                            if (markerBranch.SubBranches.Count > 0)
                            {
                                parent.AddBranch(markerBranch);
                            }
                        }

                    }//using StreamReader
                }
                catch
                {
                }
            }
        }

        //search sub branches for the target name, return them if found
        TimelineBranch GetSubBranchHelper(string name, TimelineBranch parent)
        {
            TimelineBranch subBranch = null;
            // The loop does not stop at the first match, so if two sub-branches share the name,
            // the last one is returned.
            foreach (TimelineBranch br in parent.SubBranches)
            {
                if (br.Text == name)
                {
                    subBranch = br;
                }
            }

            if (subBranch != null)
            {
                return subBranch;
            }
            else
            {
                //if we can't find it, make a new and add it as a subbranch
                TimelineBranch newbranch = new TimelineBranch(parent);
                newbranch.Text = name;
                // Adding the new branch means later Begin lines with the same group under the same
                // parent reuse it instead of creating duplicates.
                parent.AddSubBranch(newbranch);
                return newbranch;
            }
        }

        //Called for each host thread
        void ParsePerfMarkerPerThread(StreamReader sr, TimelineBranch threadBranch)
        {
            //first line is the number of entries in this thread
            if (sr.EndOfStream == false)
            {

                // The first line of a thread block is its entry count; if it is not an integer,
                // only this line is consumed and the thread stays empty.
                string numEntriesStr = sr.ReadLine();

                int numEntries = 0;

                if (int.TryParse(numEntriesStr, out numEntries))
                {
                    //each thread has a parent
                    TimelineBranch curParent = threadBranch;


                    // The two stacks stay in step: each accepted Begin pushes once on both, and
                    // each End pops once from both.
                    Stack<ulong> startTimeStack = new Stack<ulong>();
                    Stack<string> textStack = new Stack<string>();

                    // Blank lines still count toward numEntries, and the loop also stops early at
                    // end of stream.
                    for (int i = 0; i < numEntries && sr.EndOfStream == false; i++)
                    {

                        string perfmarkerline = sr.ReadLine();


                        if (perfmarkerline != null && perfmarkerline.Length > 0)
                        {
                            // Both checks match the word anywhere in the line and are not
                            // exclusive, so a line holding both words runs both blocks in turn.
                            if (perfmarkerline.IndexOf("Begin") >= 0)
                            {
                                string[] tokens = perfmarkerline.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                if(tokens.Length<4)
                                {
                                    //to prevent exceptions
                                    continue;
                                }
                                // Token 1 is the name, token 2 the start time, and token 3 the
                                // group; token 0 is not read. For example, "Begin Copy 1200
                                // Memory" pushes "Copy" and 1200, and makes the "Memory" branch
                                // the current parent.
                                string tmString = tokens[2];
                                string grpname = tokens[3];
                                ulong startTime;
                                // If the start time is not an unsigned integer, nothing is pushed
                                // and curParent does not move.
                                if(ulong.TryParse(tmString, out startTime))
                                {
                                    
                                    curParent = GetSubBranchHelper(grpname, curParent);
                                    textStack.Push(tokens[1].Replace(SPACE," "));
                                    startTimeStack.Push(startTime);
                                }
                            }
                            if (perfmarkerline.IndexOf("End") >= 0)
                            {
                                string[] tokens = perfmarkerline.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                                ulong endTime;
                                // Only the last token is read as the end time. For example, "End
                                // 1500" after the Begin above gives an item from 1200 to 1500 in
                                // the "Memory" branch, and then the parent becomes current again.
                                if (tokens.Length >= 2 && ulong.TryParse(tokens[tokens.Length - 1], out endTime))
                                {

                                    //insert timelineitem
                                    try
                                    {
                                        // Stack.Pop throws InvalidOperationException on an empty
                                        // stack, so an End without a matching Begin lands in the
                                        // catch below.
                                        TimelineItem item = new TimelineItem(curParent, startTimeStack.Pop(), endTime);
                                        item.BlockColor = Color.LightBlue;
                                        item.FontColor = Color.Black;
                                        item.Text = textStack.Pop();
                                        curParent.AddTimelineItem(item);
                                        // now go back up a level
                                        curParent = curParent.Parent;
                                    }
                                    catch //if it goes wrong, give up parsing this thread, skip the rest of its entries and return whatever we have so far
                                    {
                                        // i is bumped first because the current line is already
                                        // read; the rest of this thread's lines are drained so the
                                        // reader ends at the next thread ID.
                                        for (i++; i < numEntries && sr.EndOfStream == false; i++)
                                        {
                                            sr.ReadLine();
                                        }
                                        break;
                                    }

                                       
                                }
                            }

                        }

                    }
                }
            }

        }

        /// <summary>
        /// Applies the same Begin/End rules as the per-thread parser to every remaining line of the
        /// file, with no counts or thread blocks. On the first failing End it stops reading; items
        /// built so far are kept and the rest of the file is ignored.
        /// </summary>
        void ParsePerfMarker23(StreamReader sr, TimelineBranch markerBranch)
        {
            TimelineBranch curParent = markerBranch;
            Stack<ulong> startTimeStack = new Stack<ulong>();
            Stack<string> textStack = new Stack<string>();

            while (sr.EndOfStream == false)
            {

                string perfmarkerline = sr.ReadLine();


                if (perfmarkerline != null && perfmarkerline.Length > 0)
                {
                    if (perfmarkerline.IndexOf("Begin") >= 0)
                    {
                        string[] tokens = perfmarkerline.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (tokens.Length < 4)
                        {
                            //to prevent exceptions
                            continue;
                        }
                        string tmString = tokens[2];
                        string grpname = tokens[3];
                        ulong startTime;
                        if (ulong.TryParse(tmString, out startTime))
                        {

                            curParent = GetSubBranchHelper(grpname, curParent);
                            textStack.Push(tokens[1].Replace(SPACE, " "));
                            startTimeStack.Push(startTime);
                        }
                    }
                    if (perfmarkerline.IndexOf("End") >= 0)
                    {
                        string[] tokens = perfmarkerline.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        ulong endTime;
                        if (tokens.Length >= 2 && ulong.TryParse(tokens[tokens.Length - 1], out endTime))
                        {

                            //insert timelineitem
                            try
                            {
                                TimelineItem item = new TimelineItem(curParent, startTimeStack.Pop(), endTime);
                                item.BlockColor = Color.LightBlue;
                                item.FontColor = Color.Black;
                                item.Text = textStack.Pop();
                                curParent.AddTimelineItem(item);
                                // now go back up a level
                                curParent = curParent.Parent;
                            }
                            catch //if it goes wrong, give up parsing and return whatever we have so far
                            {
                                break;
                            }


                        }
                    }

                }
            }


        }
    }
}
