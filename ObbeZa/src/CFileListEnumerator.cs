using System;
using System.Collections.Generic;
using System.IO;

namespace ObbeZa
{
    /// <summary>
    /// The files and folders the user selected or dropped for one transfer (full paths).
    /// </summary>
    public class CArchiveList
    {
        private readonly List<string> m_items = new List<string>();

        public void add(string path)
        {
            m_items.Add(path);
        }

        internal List<string> Items
        {
            get { return m_items; }
        }
    }

    /// <summary>
    /// Walks the selected items and hands them out in sets: each folder comes before what it holds, so
    /// the receiver can create it first. Folders that cannot be read are skipped.
    /// </summary>
    public class CFileListEnumerator
    {
        private CArchiveList m_InputList;
        private int m_nItem;
        private readonly Stack<IEnumerator<string>> m_pending = new Stack<IEnumerator<string>>();

        public CFileListEnumerator()
        {
        }

        public CFileListEnumerator(ref CArchiveList inputList)
        {
            Init_input_list(ref inputList);
        }

        public void Init_input_list(ref CArchiveList inputList)
        {
            m_InputList = inputList;
            m_nItem = 0;
            m_pending.Clear();
        }

        /// <summary>
        /// Puts up to max paths into nextSet (which is cleared first) and returns how many it put in;
        /// 0 once every item has been handed out.
        /// </summary>
        public int GetNextSet(ref List<string> nextSet, int max)
        {
            nextSet.Clear();
            string path;
            while (nextSet.Count < max && (path = Next()) != null)
            {
                nextSet.Add(path);
            }
            return nextSet.Count;
        }

        /// <summary>
        /// Counts the next set of up to max paths without returning them: count is set to the number of
        /// paths and size to the bytes of the files among them. Returns the count; 0 at the end.
        /// </summary>
        public int GetNextSetInfo(ref long count, ref long size, int max)
        {
            count = 0;
            size = 0;
            string path;
            while (count < max && (path = Next()) != null)
            {
                count++;
                if (!Directory.Exists(path))
                {
                    try
                    {
                        size += new FileInfo(path).Length;
                    }
                    catch (Exception ex)
                    {
                        RPCFTLog.WriteLogFile("GetNextSetInfo : " + path + " : " + ex.Message);
                    }
                }
            }
            return (int)count;
        }

        private string Next()
        {
            while (m_pending.Count > 0)
            {
                IEnumerator<string> top = m_pending.Peek();
                if (top.MoveNext())
                {
                    string entry = top.Current;
                    if (Directory.Exists(entry))
                    {
                        Push(entry);
                    }
                    return entry;
                }
                m_pending.Pop();
            }
            if (m_InputList == null || m_nItem >= m_InputList.Items.Count)
            {
                return null;
            }
            string item = m_InputList.Items[m_nItem++];
            if (Directory.Exists(item))
            {
                Push(item);
            }
            return item;
        }

        private void Push(string folder)
        {
            try
            {
                List<string> entries = new List<string>(Directory.GetDirectories(folder));
                entries.AddRange(Directory.GetFiles(folder));
                m_pending.Push(entries.GetEnumerator());
            }
            catch (Exception ex)
            {
                RPCFTLog.WriteLogFile("CFileListEnumerator : cannot list " + folder + " : " + ex.Message);
            }
        }
    }

    /// <summary>Totals of a transfer: the number of items and the bytes of its files.</summary>
    public class CProgressInfo
    {
        private long m_nTotalFiles;
        private long m_nTotalSize;

        public void inc_total_files(long count)
        {
            m_nTotalFiles += count;
        }

        public void add_to_total_size(long size)
        {
            m_nTotalSize += size;
        }

        public long get_total_files()
        {
            return m_nTotalFiles;
        }

        public long get_total_size()
        {
            return m_nTotalSize;
        }
    }
}
