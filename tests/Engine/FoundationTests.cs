/*
 * Unit tests for the engine's foundation helpers: the min-priority queue, the multi-valued
 * dictionary, live read-only dictionary views, the bag and small enumeration helpers, the
 * worker-thread task queue, absolute paths, string escaping, portable hashing, the undo/redo
 * recorder, weak event handlers and the INI reader and writer. Each test builds its own objects
 * from literal data, drives them through public calls and checks the results with xUnit asserts,
 * so the tests share no state with one another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Halfling;
using Halfling.Collections;
using Halfling.Ini;
using Halfling.PortableHashing;
using Halfling.Threading;
using Halfling.Weak;
using Xunit;

namespace Tests.Engine
{
    public class FoundationTests
    {
        [Fact]
        public void MinQueueDequeuesInOrderAndRemoveWhereKeepsTheOrder()
        {
            var q = new MinQueue<int>(Comparer<int>.Default);
            foreach (int n in new[] { 5, 3, 9, 1, 7, 3, 8, 2, 6 })
                q.Enqueue(n);
            // RemoveWhere returns how many elements it dropped, and duplicates count separately:
            // 3, 9, 3 and 6 are the multiples of three in the input, giving 4.
            Assert.Equal(4, q.RemoveWhere(n => n % 3 == 0));
            var output = new List<int>();
            while (q.Count > 0)
                output.Add(q.Dequeue());
            // The five that remain (5, 1, 7, 8, 2) still come out in ascending order, so removing
            // from the middle keeps the queue's ordering intact.
            Assert.Equal(new[] { 1, 2, 5, 7, 8 }, output);
            // Dequeue on an empty queue throws rather than returning a default value.
            Assert.Throws<InvalidOperationException>(() => q.Dequeue());
        }

        [Fact]
        public void MultiDictionaryGroupsValuesPerKey()
        {
            // With false, a key holds each value only once: the second Add("a", 1) has no effect,
            // so "a" maps to just 1 and 2.
            var unique = new MultiDictionary<string, int>(false);
            unique.Add("a", 1);
            unique.Add("a", 1);
            unique.Add("a", 2);
            Assert.Equal(new[] { 1, 2 }, unique["a"]);

            // The clone is taken before the removals, and the check on its "a" entry further down
            // shows it does not follow later changes to the source.
            var clone = unique.Clone();
            Assert.True(unique.Remove("a", 1));
            Assert.True(unique.Remove("a", 2));
            // Removing the last value of a key removes the key itself.
            Assert.False(unique.ContainsKey("a"));
            Assert.False(unique.Remove("a", 2));
            Assert.Equal(new[] { 1, 2 }, clone["a"]);
            // This is the System.Collections.Generic exception, not the INI one of the same name
            // used by the last test.
            Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => unique["a"]);

            // With true, duplicates are kept: two "x" under 1.0 give a count of 2, while the key
            // is still listed once.
            var dupes = new MultiDictionary<double, string>(true);
            dupes.Add(1.0, "x");
            dupes.Add(1.0, "x");
            IDictionary<double, ICollection<string>> asDictionary = dupes;
            Assert.Equal(2, asDictionary[1.0].Count);
            Assert.Equal(new[] { 1.0 }, asDictionary.Keys);
        }

        [Fact]
        public void DictionaryViewsFollowTheDictionaryAndRefuseChanges()
        {
            var dict = new Dictionary<int, string> { { 1, "one" } };
            // Both views wrap the dictionary live, so the entry added after they were made is
            // counted and found.
            ICollection<int> keys = new DictionaryBase<int, string>.KeysCollection(dict);
            ICollection<string> values = new DictionaryBase<int, string>.ValuesCollection(dict);
            dict.Add(2, "two");
            Assert.Equal(2, keys.Count);
            Assert.True(keys.Contains(2));
            Assert.True(values.Contains("two"));
            // The dictionary's enumeration order is not fixed, so the values are sorted by length
            // and then text before comparing.
            Assert.Equal(new[] { "one", "two" }, values.OrderBy(v => v.Length).ThenBy(v => v));
            Assert.True(keys.IsReadOnly);
            // The views are read-only: both adding and clearing throw NotSupportedException.
            Assert.Throws<NotSupportedException>(() => keys.Add(3));
            Assert.Throws<NotSupportedException>(() => values.Clear());
        }

        [Fact]
        public void SmallCollectionHelpers()
        {
            // Remove drops one occurrence of "a" only, and the result is sorted because the bag's
            // order is not checked.
            var bag = new Bag<string>(new[] { "a", "b", "a" });
            Assert.True(bag.Remove("a"));
            Assert.Equal(new[] { "a", "b" }, bag.OrderBy(s => s));

            Assert.Equal(new[] { 3, 2, 1 }, new List<int> { 1, 2, 3 }.Backwards());
            Assert.True(EmptyEnumerable<int>.Instance.IsEmpty());
            Assert.False(new SingleEnumerable<int>(4).IsEmpty());
            Assert.Equal(4, new HashSet<int> { 3, 4 }.Find(n => n > 3));
            Assert.Equal(-1, Algorithms.IndexOf(new[] { "x", "y" }, "z"));

            // IsSubclassOfRawGeneric compares against the open generic definition: Bag<int>
            // derives from CollectionBase<>, List<int> does not.
            Assert.True(typeof(Bag<int>).IsSubclassOfRawGeneric(typeof(CollectionBase<>)));
            Assert.False(typeof(List<int>).IsSubclassOfRawGeneric(typeof(CollectionBase<>)));
        }

        [Fact]
        public void TaskQueueRunsEveryTaskAndEveryThreadEndsAfterAbort()
        {
            var queue = new ThreadedTaskQueue(3);
            int done = 0;
            for (int i = 0; i < 20; i++)
                queue.Enqueue(data => System.Threading.Interlocked.Increment(ref done));
            // WaitUntilEmpty blocks until every queued task has run, which makes the exact count
            // safe to assert.
            queue.WaitUntilEmpty();
            Assert.Equal(20, done);

            queue.Abort();
            // WaitUntilFinished runs on its own background thread so that a worker which never
            // ends fails the Join after five seconds instead of hanging the run, and cannot keep
            // the process alive afterwards.
            var waiter = new System.Threading.Thread(queue.WaitUntilFinished) { IsBackground = true };
            waiter.Start();
            Assert.True(waiter.Join(5000), "a thread still waits");
        }

        [Fact]
        public void AbsolutePathJoinsAndResolvesAgainstTheStartDirectory()
        {
            // Relative parts are expected to resolve against the process's current directory.
            string start = Directory.GetCurrentDirectory();
            var dir = new AbsolutePath("data", "maps");
            Assert.Equal(System.IO.Path.Combine(start, "data", "maps"), (string)dir);

            // The / operator appends parts, and ".." cancels the "x" before it, leaving
            // data/maps/level.map.
            AbsolutePath file = dir / "x" / ".." / "level.map";
            Assert.Equal(System.IO.Path.Combine(start, "data", "maps", "level.map"), (string)file);
            Assert.Equal("level.map", file.Filename);
            Assert.Equal("level", file.FilenameWithoutExtension);
            Assert.True(file.Directory == dir);
            // "." resolves to the start directory itself, and a string converts to an AbsolutePath
            // for comparison.
            Assert.True(new AbsolutePath(".") == (AbsolutePath)start);

            // A rooted second part replaces the base entirely, so the result ignores dir.
            var rooted = new AbsolutePath(dir, "/tmp/other.txt");
            Assert.Equal("/tmp/other.txt", (string)rooted);

            // The == operator accepts null on either side without throwing.
            AbsolutePath none = null;
            Assert.True(none == null);
            Assert.False(file == null);

            Halfling.Path relative = "Settings.txt";
            // A bare file name converted from a string has the start directory as its Directory.
            Assert.Equal(new AbsolutePath("."), relative.Directory);
        }

        [Fact]
        public void StringToolsEscapeAndRoundTrip()
        {
            // The raw text holds a quote, a backslash, a newline and a tab, which are all
            // characters that need escaping.
            string raw = "say \"hi\"\\\n\tend";
            // With true, the text is wrapped in quotes and each special character becomes a
            // backslash escape: \" \\ \n \t.
            Assert.Equal("\"say \\\"hi\\\"\\\\\\n\\tend\"", StringTools.FormatString(raw, true));
            Assert.Equal(raw, StringTools.DeformatString(StringTools.FormatString(raw, true)));
            // DeformatString recovers the raw text from either form of FormatString.
            Assert.Equal(raw, StringTools.DeformatString(StringTools.FormatString(raw, false)));
            // A trailing escaped quote is part of the text, not a closing quote.
            Assert.Equal("\"a\"", StringTools.DeformatString("\\\"a\\\""));
        }

        [Fact]
        public void PortableHashOfUnsignedIntegers()
        {
            var hasher = new PortableHasher();
            // The asserts show that a uint keeps its 32 bits and is read as a signed int, so
            // uint.MaxValue becomes -1 while 7u stays 7.
            Assert.Equal(-1, hasher.GetPortableHash(uint.MaxValue));
            Assert.Equal(7, hasher.GetPortableHash(7u));
            // A 64-bit value with high half 2 and low half 1 hashes to 1 ^ 2 = 3, so the two
            // halves are folded together with XOR.
            Assert.Equal(1 ^ 2, hasher.GetPortableHash(0x0000000200000001UL));
        }

        [Fact]
        public void VcrUndoRecordsRedoAndBack()
        {
            var list = new List<string>();
            // The capacity of 2 caps how many actions are kept: three adds leave only two
            // recorded.
            var undo = new Halfling.Vcr.Vcr(2);
            Halfling.Vcr.VcrAction remove = null, add = null;
            // Each action undoes the other and records its opposite on the linked recorder, so
            // running one from undo pushes its inverse onto redo and back; both start null so the
            // lambdas can refer to each other.
            remove = vcr => { list.RemoveAt(list.Count - 1); vcr.LinkedVcr.AddActionLast(add); };
            add = vcr => { list.Add("x"); vcr.LinkedVcr.AddActionLast(remove); };

            for (int i = 0; i < 3; i++)
                add(undo.LinkedVcr);
            Assert.Equal(2, undo.ActionCount);

            // The newest remove runs with undo as its recorder, shrinking the list from 3 to 2 and
            // pushing an add onto the redo side.
            Assert.True(undo.DoLastAction());
            Assert.Equal(2, list.Count);
            Assert.Equal(1, undo.LinkedVcr.ActionCount);
            // Replaying the add restores 3 items and puts a remove back on undo, which is again at
            // its limit of 2.
            Assert.True(undo.LinkedVcr.DoLastAction());
            Assert.Equal(3, list.Count);
            Assert.Equal(2, undo.ActionCount);

            // While the suppression scope is open, AddActionLast records nothing, so the count
            // stays at 2.
            using (undo.SuppressRecording())
                undo.AddActionLast(remove);
            Assert.Equal(2, undo.ActionCount);
        }

        [Fact]
        public void WeakEventHandlerConvertsToOneDelegate()
        {
            int calls = 0;
            // An instance method is used as the handler, so the weak handler has a target object
            // to hold.
            var counter = new Counter(() => calls++);
            var weak = new WeakEventHandler<EventArgs>(counter.Handle);
            EventHandler<EventArgs> ev = null;
            // The weak handler converts to the same delegate each time, which is why the later -=
            // finds and removes it, leaving the event null.
            ev += weak;
            ev(this, EventArgs.Empty);
            ev -= weak;
            Assert.Null(ev);
            Assert.Equal(1, calls);
            // KeepAlive keeps the counter reachable until the end, so its weakly held target
            // cannot be collected while the test still relies on it.
            GC.KeepAlive(counter);
        }

        private class Counter
        {
            private readonly Action _onCall;
            public Counter(Action onCall) { _onCall = onCall; }
            public void Handle(object sender, EventArgs e) { _onCall(); }
        }

        [Fact]
        public void IniFileRoundTripsAndEdits()
        {
            // The input mixes a leading comment, a comment after a value, a blank line and a
            // comment between sections.
            string text = "; settings\n[video]\nwidth = 800 ;pixels\nheight=600\n\n; audio part\n[audio]\nvolume=5\n";
            var ini = new IniFile(new StringReader(text));
            var written = new StringWriter();
            ini.WriteTo(written);
            // Writing the file back reproduces the input exactly; line endings are normalized to
            // \n first so that \r\n output still compares equal.
            Assert.Equal(text, written.ToString().Replace("\r\n", "\n"));

            Section video = ini.GetSection("video");
            // The value keeps the spaces around 800, and the text after ';' becomes the key's
            // Comment without the semicolon.
            Assert.Equal(" 800 ", video.GetKey("width").Value);
            Assert.Equal("pixels", video.GetKey("width").Comment);
            video.GetKey("height").Value = "720";
            video.AddKey("depth", "32");
            video.RemoveKey("width");
            // The blank line and comment before [audio] are stored as that section's
            // PrecedingText.
            Assert.Equal("\n; audio part\n", ini.GetSection("audio").PrecedingText);
            Assert.Throws<Halfling.Ini.KeyNotFoundException>(() => video.GetKey("width"));
            ini.AddSection("net").AddKey("port", "1");

            written = new StringWriter();
            ini.WriteTo(written);
            // The edited key is written without spaces, the added key follows the existing ones,
            // the removed key's line disappears together with its comment, and the new section is
            // appended at the end.
            Assert.Equal("; settings\n[video]\nheight=720\ndepth=32\n\n; audio part\n[audio]\nvolume=5\n[net]\nport=1\n",
                written.ToString().Replace("\r\n", "\n"));

            // A key that comes before any section header is rejected while reading.
            Assert.Throws<IniReadException>(() => new IniFile(new StringReader("loose=1\n[s]\n")));
        }
    }
}
