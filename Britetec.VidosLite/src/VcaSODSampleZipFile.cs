/*
 * Wraps a whole directory as a zip archive stored in the tag payload. The path constructor zips
 * the directory contents into a temporary path + ".zip", reads that file into the payload and
 * deletes it. Export reverses this: it writes the payload to path + ".zip", replaces any directory
 * at path with the extracted contents, then deletes the zip. Failures in either direction are
 * rethrown as a generic exception carrying the file or directory name and the original message.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.IO.Compression;

namespace Britetec.VidosLite
{
    public class VcaSODSampleZipFile : VcaConfigTag
    {
        public override string Print(uint maxlength)
        {
            return base.Print(maxlength);
        }

        public VcaSODSampleZipFile(VcaConfigTag tag)
            :base(tag)
        {
        }

        /// <summary>
        /// Create tag from a containing directory
        /// </summary>
        /// <param name="path"></param>
        public VcaSODSampleZipFile(string path)
            :base(0x0102, 0)
        {
            // The temporary archive sits beside the directory, outside the contents being zipped.
            string fname = path + ".zip";

            try
            {
                if (File.Exists(fname))
                {
                    File.Delete(fname);
                }

                // Passing false makes the entries the directory contents, without the directory
                // name as a top-level folder.
                ZipFile.CreateFromDirectory(path, fname, CompressionLevel.Optimal, false);

                this.payload = File.ReadAllBytes(fname);

                if (File.Exists(fname))
                    {
                        File.Delete(fname);
                    }
            }
            catch (Exception e)
            {
                throw new Exception("Cannot create ZIP file " + fname + ": " + e.Message) ;
            }
        }

        /// <summary>
        /// Writes the same archive to every path in turn; the first failure stops the loop.
        /// </summary>
        public void Export(System.Collections.Generic.IEnumerable<string> paths)
        {
            foreach (var path in paths)
            {
                Export(path);
            }
        }

        public void Export(string path)
        {
            string fname = path + ".zip";
            string dirname = Path.GetDirectoryName(fname);

            try
            {
                if (File.Exists(fname))
                {
                    File.Delete(fname);
                }

                // A file name without a directory part gives an empty string rather than null.
                // In that case the current directory is used and nothing needs to be created.
                if (!string.IsNullOrEmpty(dirname) && !Directory.Exists(dirname))
                {
                    Directory.CreateDirectory(dirname);
                }

                File.WriteAllBytes(fname, this.payload);

                // Any existing directory is deleted recursively first, because ExtractToDirectory
                // fails when it would overwrite files.
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }

                ZipFile.ExtractToDirectory(fname, path);

                if (File.Exists(fname))
                {
                    File.Delete(fname);
                } 
            }
            catch (Exception e)
            {
                throw new Exception("Cannot extract " + path + ": " + e.Message);
            }
        }
    }
}
