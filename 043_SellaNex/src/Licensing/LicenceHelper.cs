/*
 * Stores three kinds of license containers as encrypted files and unpacks the licenses inside
 * them. The Read methods load a file's bytes under a machine-wide named mutex, undo the outer
 * layer with DecryptWithHeader and turn the result into a container object. The Get methods then
 * check the container's stored Hash against its Body and decrypt the Body with the container's own
 * Key. SetLicense and SetLicenseData fill a container the other way round, and the Write methods
 * save its bytes under the same mutex. The container's Version picks RC2 or TripleDES for the
 * body, so it must be set before the Set methods run.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using SellaNex.Helpers;
using SellaNex.ServicesLocator.Interfaces.Logger;
using SellaNex.IO;
using System.Security.Cryptography;
using System.Security;
using System.Threading;
using System.Security.AccessControl;
using System.Security.Principal;

namespace SellaNex.Licensing
{
    internal partial class LicenceHelper
    {
        /// <summary>
        /// Returns null without logging when the file does not exist, and null with a log entry
        /// when the mutex wait times out or reading, decrypting or converting fails.
        /// </summary>
        public static LicenseFile ReadLicenseFile(string filename)
        {
            LicenseFile rtn = null;

            // The Global\ prefix makes this one mutex shared by every process and session on the
            // machine, and every read and write method here uses the same name, so all license
            // file access takes turns.
            Mutex fileAccessMutex = new Mutex(false, string.Format(@"Global\{0}", "TelveFenLicenseAccessMutex"));
            // Waits at most 5000 ms; ReleaseMutex in the finally block runs only on the path where
            // the mutex was acquired.
            if (fileAccessMutex.WaitOne(5000))
            {
                try
                {
                    if (File.Exists(filename))
                    {
                        using (FileStream st = new FileStream(filename, FileMode.Open))
                        {
                            byte[] data = new byte[st.Length];
                            st.Read(data, 0, (int)st.Length);

                            byte[] decrypted;
                            // Tries RC2 first; if that throws for any reason, the same bytes are
                            // tried with TripleDES, and a failure there falls through to the outer
                            // catch, which logs and returns null.
                            try
                            {
                                decrypted = DecryptWithHeader<RC2CryptoServiceProvider>(data);
                            }
                            catch (Exception)
                            {
                                decrypted = DecryptWithHeader<TripleDESCryptoServiceProvider>(data);
                            }
                            // The container comes back with its Body still encrypted; GetLicense
                            // does the inner decryption later.
                            rtn = decrypted.ReadFromBytes<LicenseFile>();
                        }
                    }
                    return rtn;
                }
                catch (Exception e)
                {
                    IFWLoggerHelper.WriteErrorEntry(null, "Unable to read license file '" + filename + "'", e, IFWLogPriority.Medium);
                    return null;
                }
                finally
                {
                    fileAccessMutex.ReleaseMutex();
                }
            }
            else
            {
                IFWLoggerHelper.WriteErrorEntry(null, "License file access timeout!", IFWLogPriority.High);
                return null;
            }
        }

        /// <summary>
        /// Creates or overwrites the file; exceptions from opening or writing reach the caller
        /// after the mutex is released, while a mutex timeout is only logged, nothing is written
        /// and the caller gets no signal.
        /// </summary>
        public static void WriteLicenseFile(LicenseFile licenseFile, string outputPath)
        {
            Mutex fileAccessMutex = new Mutex(false, string.Format(@"Global\{0}", "TelveFenLicenseAccessMutex"));
            if (fileAccessMutex.WaitOne(5000))
            {
                try
                {
                    using (FileStream st = new FileStream(outputPath, FileMode.Create))
                    {
                        byte[] buffer = licenseFile.GetBytes();
                        st.Write(buffer, 0, buffer.Length);
                        // Flush(true) also pushes the data through to disk before the stream
                        // closes and the access rules are changed.
                        st.Flush(true);
                    }

                    //Set file rights for all users
                    try
                    {
                        // The file is already written at this point, so a failure to add the
                        // full-control rule for the WorldSid group is logged and the method still
                        // returns normally.
                        SecurityIdentifier everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                        FileSecurity fileSecu = File.GetAccessControl(outputPath);
                        fileSecu.SetAccessRule(new FileSystemAccessRule(everyone, FileSystemRights.FullControl, AccessControlType.Allow));
                        File.SetAccessControl(outputPath, fileSecu);
                    }
                    catch (Exception e1)
                    {
                        IFWLoggerHelper.WriteErrorEntry(null, "Unable to set access rights on file '" + outputPath + "'.", e1, IFWLogPriority.High);
                    }
                }
                finally
                {
                    fileAccessMutex.ReleaseMutex();
                }
            }
            else
            {
                IFWLoggerHelper.WriteErrorEntry(null, "License file access timeout!", IFWLogPriority.High);
            }
        }

        /// <summary>
        /// Returns default(T) for a null container, for a hash mismatch (without logging) and for
        /// any exception while decrypting or converting (logged as a warning).
        /// </summary>
        public static T GetLicense<T>(LicenseFile licenseFile)
        {
            if (licenseFile == null)
            {
                return default(T);
            }

            T rtn;

            try
            {
                rtn = default(T);

                //Check hash
                byte[] hash = IFWHashHelper.GetHash(licenseFile.Body);
                // The hash is taken over the still-encrypted Body, which matches SetLicense, where
                // the hash is computed after encrypting.
                if (!hash.SequenceEqual(licenseFile.Hash))
                {
                    return default(T);
                }

                //Decrypt
                byte[] unprotected = licenseFile.Version < 3 ? Decrypt<RC2CryptoServiceProvider>(licenseFile.Body, licenseFile.Key) : Decrypt<TripleDESCryptoServiceProvider>(licenseFile.Body, licenseFile.Key);
                // The cipher follows the container's Version, as in SetLicense: Version 2 means
                // RC2 with an 8-byte key, Version 3 or higher means TripleDES with a 16-byte key;
                // the plain bytes are then turned into a T.
                rtn = unprotected.ReadFromBytes<T>();
            }
            catch (Exception ex)
            {
                //Log error
                IFWLoggerHelper.WriteWarningEntry(null, "Unable to decrypt license " + ex.Message, IFWLogPriority.Medium);
                return default(T);
            }

            return rtn;
        }

        /// <summary>
        /// Fills CreationDate, Key, Body and Hash from the license; Version must already hold its
        /// final value, because the key size and the cipher both depend on it and GetLicense picks
        /// the cipher by the same rule.
        /// </summary>
        internal static void SetLicense<T>(LicenseFile licenseFile, T license)
        {
            // The creation time is stored in UTC.
            licenseFile.CreationDate = DateTime.Now.ToUniversalTime();
            // A new random key is made on every call, so storing the same license twice gives
            // different Key, Body and Hash values.
            licenseFile.Key = licenseFile.Version < 3 ? MakeKey<RC2CryptoServiceProvider>() : MakeKey<TripleDESCryptoServiceProvider>();

            byte[] data = license.GetBytes();
            licenseFile.Body = licenseFile.Version < 3 ? Encrypt<RC2CryptoServiceProvider>(data, licenseFile.Key) : Encrypt<TripleDESCryptoServiceProvider>(data, licenseFile.Key);
            // The hash must be computed last, over the encrypted Body, or the check in GetLicense
            // would fail.
            licenseFile.Hash = IFWHashHelper.GetHash(licenseFile.Body);
        }

        /// <summary>
        /// Fills a buffer of GetKeySize&lt;T&gt;() bytes from the cryptographic random generator;
        /// the result depends on no input.
        /// </summary>
        internal static byte[] MakeKey<T>() where T : SymmetricAlgorithm
        {
            int KeySize = GetKeySize<T>();

            byte[] keyBuffer = new byte[KeySize];
            using (RNGCryptoServiceProvider r = new RNGCryptoServiceProvider())
            {
                r.GetBytes(keyBuffer);
            }

            return keyBuffer;
        }

        /// <summary>
        /// For RC2, the key bytes are used as both Key and IV, which works because the 8-byte RC2
        /// key matches RC2's 8-byte block. For every other algorithm it sets ECB mode with PKCS7
        /// padding, and no IV is set.
        /// </summary>
        private static void InitCryptoService<T>(T instance, byte[] key) where T : SymmetricAlgorithm
        {
            if (instance is RC2CryptoServiceProvider)
            {
                instance.Key = key;
                instance.IV = key;
            }
            else
            {
                instance.Key = key;
                instance.Mode = CipherMode.ECB;
                instance.Padding = PaddingMode.PKCS7;
            }
        }

        /// <summary>
        /// Returns 8 bytes (64 bits) for RC2 and 16 bytes (128 bits) for any other type, which for
        /// TripleDES is a two-key 128-bit key.
        /// </summary>
        private static int GetKeySize<T>() where T : System.Security.Cryptography.SymmetricAlgorithm
        {
            if (typeof(T) == typeof(RC2CryptoServiceProvider))
            {
                return 8;
            }
            else
            {
                return 16;
            }
        }

        /// <summary>
        /// Unlike ReadLicenseFile, this has no existence check: a missing file makes the FileStream
        /// constructor throw, and that is caught, logged and returned as null.
        /// </summary>
        public static LicenseDataFile ReadLicenseDataFile(string filename)
        {
            LicenseDataFile rtn = null;

            Mutex fileAccessMutex = new Mutex(false, string.Format(@"Global\{0}", "TelveFenLicenseAccessMutex"));
            if (fileAccessMutex.WaitOne(5000))
            {
                try
                {
                    using (FileStream st = new FileStream(filename, FileMode.Open))
                    {
                        byte[] data = new byte[st.Length];
                        st.Read(data, 0, (int)st.Length);

                        byte[] decrypted;
                        try
                        {
                            // Same RC2-then-TripleDES fallback as ReadLicenseFile, ending in the
                            // outer catch if both fail.
                            decrypted = DecryptWithHeader<RC2CryptoServiceProvider>(data);
                        }
                        catch (Exception)
                        {
                            decrypted = DecryptWithHeader<TripleDESCryptoServiceProvider>(data);
                        }

                        rtn = decrypted.ReadFromBytes<LicenseDataFile>();
                    }

                    return rtn;
                }
                catch (Exception e)
                {
                    IFWLoggerHelper.WriteErrorEntry(null, "Unable to read License Data File '" + filename + "'", e, IFWLogPriority.Medium);
                    return null;
                }
                finally
                {
                    fileAccessMutex.ReleaseMutex();
                }
            }
            else
            {
                IFWLoggerHelper.WriteErrorEntry(null, "License file access timeout!", IFWLogPriority.High);
                return null;
            }
        }

        /// <summary>
        /// Follows the same steps and failure behavior as WriteLicenseFile, for a LicenseDataFile
        /// container, under the same shared mutex.
        /// </summary>
        public static void WriteLicenseDataFile(LicenseDataFile licenseDataFile, string outputPath)
        {
            Mutex fileAccessMutex = new Mutex(false, string.Format(@"Global\{0}", "TelveFenLicenseAccessMutex"));
            if (fileAccessMutex.WaitOne(5000))
            {
                try
                {
                    using (FileStream st = new FileStream(outputPath, FileMode.Create))
                    {
                        byte[] buffer = licenseDataFile.GetBytes();
                        st.Write(buffer, 0, buffer.Length);
                        st.Flush(true);
                    }

                    //Set file rights for all users
                    try
                    {
                        SecurityIdentifier everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                        FileSecurity fileSecu = File.GetAccessControl(outputPath);
                        fileSecu.SetAccessRule(new FileSystemAccessRule(everyone, FileSystemRights.FullControl, AccessControlType.Allow));
                        File.SetAccessControl(outputPath, fileSecu);
                    }
                    catch (Exception e1)
                    {
                        IFWLoggerHelper.WriteErrorEntry(null, "Unable to set access rights on file '" + outputPath + "'.", e1, IFWLogPriority.High);
                    }
                }
                finally
                {
                    fileAccessMutex.ReleaseMutex();
                }
            }
            else
            {
                IFWLoggerHelper.WriteErrorEntry(null, "License file access timeout!", IFWLogPriority.High);
            }
        }

        /// <summary>
        /// Has no null check, so a null container throws inside the try and comes back as
        /// default(T); a hash mismatch or any failure also returns default(T) with no log entry.
        /// </summary>
        public static T GetLicenseData<T>(LicenseDataFile licenseDataFile)
        {
            T rtn;

            try
            {
                rtn = default(T);

                //Check hash
                byte[] hash = IFWHashHelper.GetHash(licenseDataFile.Body);
                if (!hash.SequenceEqual(licenseDataFile.Hash))
                {
                    return default(T);
                }

                //Decrypt
                byte[] unprotected = licenseDataFile.Version < 2 ? Decrypt<RC2CryptoServiceProvider>(licenseDataFile.Body, licenseDataFile.Key) : Decrypt<TripleDESCryptoServiceProvider>(licenseDataFile.Body, licenseDataFile.Key);
                // For data files, TripleDES starts at Version 2, not 3: Version 1 uses RC2 and
                // Version 2 uses TripleDES.
                rtn = unprotected.ReadFromBytes<T>();
            }
            catch (Exception)
            {
                return default(T);
            }
            
            return rtn;
        }

        /// <summary>
        /// Does the same as SetLicense but uses the Version 2 threshold that GetLicenseData uses;
        /// the hash is again computed last, over the encrypted Body.
        /// </summary>
        internal static void SetLicenseData<T>(LicenseDataFile licenseDataFile, T licenseData)
        {
            licenseDataFile.CreationDate = DateTime.Now.ToUniversalTime();
            licenseDataFile.Key = licenseDataFile.Version < 2 ? MakeKey<RC2CryptoServiceProvider>() : MakeKey<TripleDESCryptoServiceProvider>();

            byte[] data = licenseData.GetBytes();
            licenseDataFile.Body = licenseDataFile.Version < 2 ? Encrypt<RC2CryptoServiceProvider>(data, licenseDataFile.Key) : Encrypt<TripleDESCryptoServiceProvider>(data, licenseDataFile.Key);
            licenseDataFile.Hash = IFWHashHelper.GetHash(licenseDataFile.Body);
        }

        /// <summary>
        /// use a signed document through IFWLicenseService 
        /// </summary>
        [Obsolete("Use signed document through IFWLicenseService")]
        public static LicensedFileDataFile ReadLicensedFileDataFile(string filename)
        {
            LicensedFileDataFile rtn = null;

            Mutex fileAccessMutex = new Mutex(false, string.Format(@"Global\{0}", "TelveFenLicenseAccessMutex"));
            if (fileAccessMutex.WaitOne(5000))
            {
                try
                {
                    using (FileStream st = new FileStream(filename, FileMode.Open))
                    {
                        byte[] data = new byte[st.Length];
                        st.Read(data, 0, (int)st.Length);

                        // Only RC2 is tried here, with no TripleDES fallback, so a file whose
                        // outer layer needs TripleDES ends in the catch and returns null.
                        byte[] decrypted = DecryptWithHeader<RC2CryptoServiceProvider>(data);

                        rtn = decrypted.ReadFromBytes<LicensedFileDataFile>();
                    }

                    return rtn;
                }
                catch (Exception e)
                {
                    IFWLoggerHelper.WriteErrorEntry(null, "Unable to read License data file '" + filename + "'", e, IFWLogPriority.Medium);
                    return null;
                }
                finally
                {
                    fileAccessMutex.ReleaseMutex();
                }
            }
            else
            {
                IFWLoggerHelper.WriteErrorEntry(null, "License file access timeout!", IFWLogPriority.High);
                return null;
            }
        }

        [Obsolete("Use signed document through IFWLicenseService")]
        public static LicensedFileDataFile ReadLicensedFileDataFile(byte[] data)
        {
            // Works on bytes already in memory, so it takes no mutex; any exception returns null
            // with no log entry.
            LicensedFileDataFile rtn = null;
            try
            {
                byte[] decrypted = DecryptWithHeader<RC2CryptoServiceProvider>(data);
                rtn = decrypted.ReadFromBytes<LicensedFileDataFile>();
                return rtn;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Does the same hash-then-decrypt steps as GetLicenseData but always with RC2; a null
        /// container or any failure returns default(T) without logging.
        /// </summary>
        [Obsolete("Use signed document through IFWLicenseService")]
        public static T GetLicensedFileData<T>(LicensedFileDataFile LicensedFileDataFile)
        {
            T rtn;

            try
            {
                rtn = default(T);

                //Check hash
                byte[] hash = IFWHashHelper.GetHash(LicensedFileDataFile.Body);
                if (!hash.SequenceEqual(LicensedFileDataFile.Hash))
                {
                    return default(T);
                }

                //Decrypt
                byte[] unprotected = Decrypt<RC2CryptoServiceProvider>(LicensedFileDataFile.Body, LicensedFileDataFile.Key);
                rtn = unprotected.ReadFromBytes<T>();
            }
            catch (Exception)
            {
                return default(T);
            }

            return rtn;
        }
    }
}
