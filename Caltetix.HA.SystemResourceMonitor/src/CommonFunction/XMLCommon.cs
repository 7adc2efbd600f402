/*
 * Builds an XML element tree in memory and writes it to one file on Close, optionally rotating the
 * file by size and appending to its earlier content. SetStartElement and SetEndElement move a
 * cursor through the tree, the Set*String calls add leaf elements under that cursor, and Close
 * runs last.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace Caltetix.HA.SystemResourceMonitor.CommonFunction
{
    public enum XMLMode
    {
        ReadWrite
    }

    /// <summary>
    /// XML ファイル出力。Close で書き込む。上書きしない場合は既存のルートの子要素の後に追加し、
    /// ローテートする場合は maxFileSizeKB に達したファイルを .1 に移す（全部で maxFileNum 個）
    /// </summary>
    public class XMLCommon
    {
        private readonly string path;

        private readonly int maxFileSizeKB;

        private readonly int maxFileNum;

        private readonly bool rotate;

        private readonly bool overwrite;

        private XElement root;

        // 開いている要素（全部閉じたら null）
        private XElement current;

        public XMLCommon(string path, XMLMode mode, int maxFileSizeKB, int maxFileNum, bool rotate, bool overwrite)
        {
            this.path = path;
            this.maxFileSizeKB = maxFileSizeKB;
            this.maxFileNum = maxFileNum;
            this.rotate = rotate;
            this.overwrite = overwrite;
        }

        public void SetStartElement(string name)
        {
            var element = new XElement(name);
            if (root == null)
            {
                // The first element only holds the tree: Close writes its children under rootName
                // and drops this element's own name.
                root = element;
            }
            else
            {
                current.Add(element);
            }
            current = element;
        }

        public void SetElementString(string name, string value)
        {
            current.Add(new XElement(name, value));
        }

        /// <summary>
        /// 値を UTF-8 でパーセントエンコードして出力する（どの文字でも残る）
        /// </summary>
        public void SetEncodedElementString(string name, string value)
        {
            SetElementString(name, Uri.EscapeDataString(value));
        }

        public void SetEndElement()
        {
            // Ending the outermost element leaves current at null, since the root has no parent.
            current = current?.Parent;
        }

        public void Close(string rootName)
        {
            if (rotate && File.Exists(path) && new FileInfo(path).Length >= maxFileSizeKB * 1024L)
            {
                // path.(n-1) → path.n … path → path.1
                for (int i = maxFileNum - 1; i >= 1; i--)
                {
                    // With maxFileNum 3, the loop moves path.1 to path.2, then path to path.1, so
                    // three files remain. With maxFileNum 1 nothing is moved, and the Delete below
                    // discards the file.
                    string from = i == 1 ? path : path + "." + (i - 1);
                    if (File.Exists(from))
                    {
                        File.Move(from, path + "." + i, true);
                    }
                }
                File.Delete(path);
            }

            var output = new XElement(rootName);
            if (!overwrite && File.Exists(path))
            {
                // After a rotation the file is gone, so the new output starts empty instead of
                // appending to the moved content.
                output.Add(XDocument.Load(path).Root.Elements());
            }
            if (root != null)
            {
                output.Add(root.Elements());
            }
            new XDocument(output).Save(path);
        }
    }
}
