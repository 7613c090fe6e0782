using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObbeZa;
using Xunit;

namespace ObbeZa.Tests
{
    public class FileListTests : System.IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "obbeza_" + Path.GetRandomFileName());

        public FileListTests()
        {
            Directory.CreateDirectory(Path.Combine(root, "sel", "sub"));
            File.WriteAllBytes(Path.Combine(root, "sel", "a.txt"), new byte[10]);
            File.WriteAllBytes(Path.Combine(root, "sel", "sub", "b.txt"), new byte[20]);
            File.WriteAllBytes(Path.Combine(root, "single.bin"), new byte[5]);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        private CArchiveList Selection()
        {
            CArchiveList list = new CArchiveList();
            list.add(Path.Combine(root, "sel"));
            list.add(Path.Combine(root, "single.bin"));
            return list;
        }

        [Fact]
        public void Upload_sets_hand_out_every_item_with_each_folder_before_its_contents()
        {
            CArchiveList input = Selection();
            CFileListEnumerator en = new CFileListEnumerator();
            en.Init_input_list(ref input);
            List<string> set = new List<string>();
            List<string> all = new List<string>();
            List<int> sizes = new List<int>();
            int n;
            while ((n = en.GetNextSet(ref set, 2)) > 0)
            {
                sizes.Add(n);
                all.AddRange(set);
            }

            Assert.Equal(new[] { 2, 2, 1 }, sizes);
            Assert.Equal(5, all.Distinct().Count());
            Assert.True(all.IndexOf(Path.Combine(root, "sel")) < all.IndexOf(Path.Combine(root, "sel", "sub")));
            Assert.True(all.IndexOf(Path.Combine(root, "sel", "sub")) < all.IndexOf(Path.Combine(root, "sel", "sub", "b.txt")));
            Assert.Equal(0, en.GetNextSet(ref set, 2));
            Assert.Empty(set);
        }

        [Fact]
        public void Progress_totals_count_every_item_and_the_bytes_of_the_files()
        {
            // As CFileTransfer.calculate_total_progress_info gathers them, in chunks.
            CArchiveList input = Selection();
            CFileListEnumerator en = new CFileListEnumerator(ref input);
            CProgressInfo progress = new CProgressInfo();
            long count = 0, size = 0;
            int rstat = en.GetNextSetInfo(ref count, ref size, 3);
            while (rstat > 0)
            {
                progress.inc_total_files(count);
                progress.add_to_total_size(size);
                rstat = en.GetNextSetInfo(ref count, ref size, 3);
            }

            Assert.Equal(5, progress.get_total_files());
            Assert.Equal(35, progress.get_total_size());
        }

        [Fact]
        public void Transfer_events_added_by_another_thread_while_they_are_taken_all_come_out_once()
        {
            // CFTEventLog is internal to the program: it is reached by reflection.
            System.Type logType = typeof(CArchiveList).Assembly.GetType("CFTEventLog");
            object log = System.Activator.CreateInstance(logType);
            System.Reflection.MethodInfo add = logType.GetMethod("Add");
            System.Reflection.MethodInfo getEventList = logType.GetMethod("GetEventList");
            const int total = 1000000;
            // Half is queued first, so the first take is long enough for the writer to add during it.
            for (int i = 0; i < total / 2; i++)
                add.Invoke(log, new object[] { i.ToString() });
            System.Exception writerFault = null;
            System.Threading.Thread writer = new System.Threading.Thread(() =>
            {
                try
                {
                    for (int i = total / 2; i < total; i++)
                        add.Invoke(log, new object[] { i.ToString() });
                }
                catch (System.Exception ex)
                {
                    writerFault = ex;
                }
            });
            object[] args = { new List<string>() };
            List<string> taken = new List<string>();
            writer.Start();
            try
            {
                while (writer.IsAlive)
                {
                    if ((int)getEventList.Invoke(log, args) > 0)
                        taken.AddRange((List<string>)args[0]);
                }
            }
            finally
            {
                writer.Join();
            }
            if ((int)getEventList.Invoke(log, args) > 0)
                taken.AddRange((List<string>)args[0]);

            Assert.Null(writerFault);
            Assert.Equal(total, taken.Count);
            Assert.Equal(total, taken.Distinct().Count());
        }
    }
}
