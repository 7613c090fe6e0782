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
    }
}
