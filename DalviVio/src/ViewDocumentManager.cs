/*
 * Shows a tree of the folders under the pad's documents directory and passes the PDF files the
 * user picks to the presenter, together with the selected folder. RefreshFiles builds the tree in
 * the constructor and rebuilds it on request. It can be called from any thread because it moves
 * itself onto the UI thread. Each node's Name holds its path relative to the documents folder,
 * joined with backslashes, and the root's Name is empty. Presenter must be set before the upload
 * button is clicked.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DalviVio.Presentation.IPresenter;
using DalviVio.Presentation.IView;
using CoreProgram = DalviVio.Core.Class.Util.Program;

namespace DalviVio
{
    /// <summary>
    /// Lists the pad's documents folder (MSFSPad/documents) and its folders, and uploads PDF files
    /// into the chosen folder.
    /// </summary>
    public class ViewDocumentManager : Form, IViewDocumentManager
    {
        /// <summary>
        /// Only RefreshFiles fills this tree. The node Name keys are relative paths, and those keys
        /// are what the upload reads back.
        /// </summary>
        private readonly TreeView documentsTree;

        public IViewDocumentManagerPresenter Presenter { get; set; }

        public ViewDocumentManager()
        {
            Label titleLabel = ViewDialogue.TitleLabel("Documents");
            documentsTree = new TreeView
            {
                BackColor = Color.FromArgb(30, 30, 30),
                BorderStyle = BorderStyle.None,
                Font = new Font("Arial", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 0),
                ForeColor = Color.White,
                Location = new Point(12, 40),
                Size = new Size(498, 300)
            };
            Button uploadButton = ViewDialogue.FlatButton("Upload PDF", new Point(12, 350), Color.FromArgb(58, 185, 248));
            uploadButton.Size = new Size(246, 35);
            uploadButton.Click += uploadButton_Click;
            Button closeButton = ViewDialogue.FlatButton("Close", new Point(264, 350), Color.Silver);
            closeButton.Size = new Size(246, 35);
            closeButton.Click += (sender, e) => Close();

            BackColor = Color.FromArgb(16, 16, 16);
            ClientSize = new Size(522, 397);
            Controls.AddRange(new Control[] { titleLabel, documentsTree, uploadButton, closeButton });
            FormBorderStyle = FormBorderStyle.FixedSingle;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "DalviVio documents";
            // The tree is built during construction, so the documents folder already exists before
            // the window is first shown.
            RefreshFiles();
        }

        /// <summary>
        /// Lists the documents folder again: its folders, and in each the documents (a folder of
        /// page images per converted PDF).
        /// </summary>
        public void RefreshFiles()
        {
            // Invoke waits, so a caller on another thread returns only after the tree has been
            // rebuilt.
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(RefreshFiles));
                return;
            }
            string documents = CoreProgram.GetDirectory() + "\\MSFSPad\\documents";
            // CreateDirectory does nothing when the folder already exists, so GetDirectories below
            // always finds a folder to list.
            Directory.CreateDirectory(documents);
            documentsTree.Nodes.Clear();
            // The root gets an empty key, which the upload handler turns into null.
            TreeNode root = documentsTree.Nodes.Add("", "documents");
            addFolders(root, documents, "");
            root.ExpandAll();
            documentsTree.SelectedNode = root;
        }

        /// <summary>
        /// Recurses depth first and adds one child node per subfolder, keyed by its relative path.
        /// For example, documents\A\B gets the key "A\B" and shows the text "B". Only folders are
        /// listed; files inside them never appear.
        /// </summary>
        private static void addFolders(TreeNode node, string folder, string relative)
        {
            foreach (string dir in Directory.GetDirectories(folder))
            {
                // Path.GetFileName keeps only the last path segment, which becomes the node's
                // display text.
                string name = Path.GetFileName(dir.Replace('\\', '/'));
                string path = relative == "" ? name : relative + "\\" + name;
                addFolders(node.Nodes.Add(path, name), dir, path);
            }
        }

        /// <summary>
        /// Sends the chosen PDF files to the presenter, with the selected folder as their path.
        /// </summary>
        private void uploadButton_Click(object sender, EventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog { Filter = "PDF files (*.pdf)|*.pdf", Multiselect = true };
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                string path = documentsTree.SelectedNode?.Name;
                // When nothing is selected, or the root is selected, the presenter receives null
                // instead of an empty string. Otherwise it receives a relative path such as "A\B".
                Presenter.UploadMultiplePdf(dialog.FileNames, string.IsNullOrEmpty(path) ? null : path);
            }
        }
    }
}
