/*
 * Holds one raw line of INI text; subclasses edit parts of it by rewriting the protected contents.
 */
namespace Halfling.Ini {
    public class Line {
        protected string contents;

        public Line(string contents) {
            this.contents = contents;
        }

        public override string ToString() {
            return contents;
        }

        public string Contents {
            get { return contents; }
            set { contents = value; }
        }
    }
}
