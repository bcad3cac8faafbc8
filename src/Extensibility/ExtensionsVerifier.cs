/*
 * Scans an extensions folder inside a separate AppDomain, extracts each chosen archive into its
 * own shadow folder, loads its main DLL and hands back only load metadata. GetAssemblyLoadResults
 * creates the domain and calls GetAssemblyLoadResultsInternal through a proxy, once for the user
 * folder and optionally again for a built-in folder, then merges the two result sets by extension
 * name. It unloads the domain in a finally block. Each chosen file goes through
 * VerifyExtensionInternal in parallel. That method reuses an existing extraction when IsUpToDate
 * matches it against the archive, otherwise clears the folder and re-extracts it, skipping
 * SDK-named entries, then loads the DLL and applies the VerifyAssembly version checks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Threading;
using System.Threading.Tasks;
using Privobex.IO;

namespace Privobex.Extensibility
{
    /// <summary>
    /// This class is marked as MarshalByRefObject so that it can be created in a separate same-process AppDomain.
    /// It loads extension files there and only returns metadata about the assemblies.
    /// </summary>
    internal sealed class ExtensionsVerifier : MarshalByRefObject
    {
        /// <summary>
        /// Guard held on the instance living in the verifier domain, so
        /// CoreRedirection.EnableAssemblyBinding runs on the first internal call only and the
        /// built-in pass on the same proxy skips it.
        /// </summary>
        private bool redirectionEnabled = false;
        /// <summary>
        /// Called in the caller's domain. A missing user extensions folder returns an empty array
        /// straight away, without looking at the built-in folder.
        /// </summary>
        public static ExtensionLoadResult[] GetAssemblyLoadResults(PrivobexExtensionsManager extensionsManager)
        {
            string[] fileExtensions = extensionsManager.FileExtensions;
            var path = extensionsManager.ExtensionsPath;

            if (!Directory.Exists(path))
                return new ExtensionLoadResult[0];

            // The new domain copies the current evidence and setup information. Assemblies loaded
            // during verification stay in it and go away when it is unloaded in the finally block.
            AppDomain verifierDomain = AppDomain.CreateDomain("ExtensionsVerifierDomain", AppDomain.CurrentDomain.Evidence, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // Because the class derives from MarshalByRefObject, the unwrapped object is a
                // proxy, so every call on verifier executes inside verifierDomain.
                var verifier = (ExtensionsVerifier)verifierDomain.CreateInstanceAndUnwrap(typeof(ExtensionsVerifier).Assembly.FullName, typeof(ExtensionsVerifier).FullName);
                var extensionsResults = verifier.GetAssemblyLoadResultsInternal(path, fileExtensions, extensionsManager.ExtensionsTempPath, extensionsManager.RedirectedAssemblies, extensionsManager.CoreAssembly.GetName(), extensionsManager.MinimumAllowedVersion);

                if (!string.IsNullOrWhiteSpace(extensionsManager.BuiltInExtensionsPath) && Directory.Exists(extensionsManager.BuiltInExtensionsPath))
                {
                    // Built-in extensions are extracted under a ".core" subfolder of the temp
                    // path, so their shadow folders cannot collide with user extensions of the
                    // same name.
                    var builtInExtensionsResults = verifier.GetAssemblyLoadResultsInternal(extensionsManager.BuiltInExtensionsPath, fileExtensions, Path.Combine(extensionsManager.ExtensionsTempPath, ".core"), extensionsManager.RedirectedAssemblies, extensionsManager.CoreAssembly.GetName(), extensionsManager.MinimumAllowedVersion);
                    var mergedResultNames = new Dictionary<string, ExtensionLoadResult>();

                    // Built-in results come first, so ties are settled in their favour. Example:
                    // built-in Foo loaded at 1.0 and user Foo loaded at 2.0 gives the user result;
                    // if user Foo failed, the built-in one stays. Results with an empty name are
                    // dropped from the merged set.
                    foreach (var result in builtInExtensionsResults.Concat(extensionsResults))
                    {
                        if (!string.IsNullOrEmpty(result.ExtensionName))
                        {
                            ExtensionLoadResult previous;
                            if (mergedResultNames.TryGetValue(result.ExtensionName, out previous))
                            {
                                // A later result replaces an earlier one only if it loaded and the
                                // earlier one failed or has a lower version. Equal versions keep
                                // the earlier entry, and a failed result never displaces anything.
                                if (result.Loaded && (!previous.Loaded || previous.Version < result.Version))
                                {
                                    // prefer a successful load or a newer version
                                    mergedResultNames[result.ExtensionName] = result;
                                }
                            }
                            else
                            {
                                mergedResultNames[result.ExtensionName] = result;
                            }
                        }
                    }

                    return mergedResultNames.Values.ToArray();
                }

                return extensionsResults;
            }
            finally
            {
                // Runs even when a proxy call throws, so the verifier domain and its loaded
                // assemblies are always released.
                AppDomain.Unload(verifierDomain);
            }
        }

        /// <summary>
        /// Runs inside the verifier domain. It returns one result per chosen file, except files
        /// whose expected DLL is missing, which yield null and are left out.
        /// </summary>
        private ExtensionLoadResult[] GetAssemblyLoadResultsInternal(string path, string[] fileExtensions, string shadowRoot, AssemblyName[] sdkAssemblyNames, AssemblyName coreAssemblyName, Version minimumAllowedVersion)
        {
            if (!this.redirectionEnabled)
            {
                CoreRedirection.EnableAssemblyBinding(sdkAssemblyNames);
                this.redirectionEnabled = true;
            }

            // Shadow folders for each extension are created beneath this root. The call does
            // nothing if the root already exists.
            Directory.CreateDirectory(shadowRoot);

            // The position in fileExtensions becomes a priority where lower wins. With [".x",
            // ".y"] and both Foo.x and Foo.y present, Foo.x (index 0) is chosen. A repeated
            // extension keeps its last index.
            var fileExtensionPriorities = new Dictionary<string, int>(fileExtensions.Length, StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < fileExtensions.Length; i++)
            {
                fileExtensionPriorities[fileExtensions[i]] = i;
            }

            var loadResults = new ConcurrentBag<ExtensionLoadResult>();
            // Files are grouped by base name ignoring case, so Foo.x and foo.y compete. The body
            // runs on several threads, hence the ConcurrentBag, and the order of the returned
            // array is not defined.
            Parallel.ForEach(
                Directory.EnumerateFiles(path, "*.*")
                    .Where(p => fileExtensions.Any(d => p.EndsWith(d, StringComparison.OrdinalIgnoreCase)))
                    .GroupBy(p => Path.GetFileNameWithoutExtension(p), StringComparer.OrdinalIgnoreCase)
                    // select only the highest priority version of the extension
                    .Select(g => g.OrderBy(x => fileExtensionPriorities[Path.GetExtension(x)]).First()),
                f =>
                {
                    // A null result means no DLL was found for this file, so it produces no entry.
                    var loadResult = VerifyExtensionInternal(f, shadowRoot, sdkAssemblyNames, coreAssemblyName, minimumAllowedVersion);
                    if (loadResult != null)
                        loadResults.Add(loadResult);
                }
            );

            return loadResults.ToArray();
        }

        /// <summary>
        /// Extraction problems give a failed result with no DLL path or version. A missing DLL
        /// gives null. Otherwise loading and verification decide between a successful and a failed
        /// result.
        /// </summary>
        private static ExtensionLoadResult VerifyExtensionInternal(string bmxFileName, string shadowRoot, IEnumerable<AssemblyName> sdkAssemblyNames, AssemblyName coreAssemblyName, Version minimumAllowedVersion)
        {
            var name = Path.GetFileNameWithoutExtension(bmxFileName);
            var shadowPath = Path.Combine(shadowRoot, name);

            try
            {
                // An unchanged extension whose shadow folder already mirrors the archive is not
                // cleared or rewritten on each scan.
                if (!IsUpToDate(bmxFileName, shadowPath, sdkAssemblyNames))
                {
                    DirectoryEx.Create(shadowPath);

                    // Up to 100 clear attempts are made, with a one-second sleep after each
                    // failure. The 100th failure throws an IOException wrapping the last error,
                    // after roughly 99 seconds of waiting.
                    bool success = false;
                    var tries = 0;
                    do
                    {
                        try
                        {
                            DirectoryEx.Clear(shadowPath);
                            success = true;
                        }
                        catch (Exception ex)
                        {
                            tries++;
                            if (tries >= 100)
                            {
                                throw new IOException("The extension temporary directory (" + shadowRoot + ") could not be cleared. A file in the directory may be locked.", ex);
                            }
                            Thread.Sleep(1000);
                        }
                    }
                    while (!success);

                    // Uses the same IsNotSdkAssembly filter as IsUpToDate, so the next up-to-date
                    // check counts the same set of files.
                    AH.ExtractZip(bmxFileName, shadowPath, entry => IsNotSdkAssembly(entry, sdkAssemblyNames));
                }
            }
            catch (Exception ex)
            {
                // Any failure in the up-to-date check, clearing or extraction, including the
                // IOException above, becomes a failed result with neither a DLL path nor a
                // version.
                return ExtensionLoadResult.FromFailedLoad(
                    bmxFileName,
                    null,
                    null,
                    new Exception[] { new FileLoadException("The contents of extension " + Path.GetFileName(bmxFileName) + " could not be extracted: " + ex.Message, ex) }
                );
            }

            string dllPath = null;
            UpackMetadata manifest = null;
            try
            {
                // If upack.json exists, the DLL is expected at package/<name>.dll and the manifest
                // version is read; for example Foo gives shadow/Foo/package/Foo.dll. Otherwise the
                // DLL must sit at the shadow folder root and there is no manifest version.
                var manifestPath = Path.Combine(shadowPath, "upack.json");
                if (File.Exists(manifestPath))
                {
                    dllPath = Path.Combine(shadowPath, "package", name + ".dll");

                    using (var manifestStream = File.OpenRead(manifestPath))
                    {
                        manifest = (UpackMetadata)new DataContractJsonSerializer(typeof(UpackMetadata)).ReadObject(manifestStream);
                    }
                }
                else
                {
                    // just check for the same name as the primary bmx
                    dllPath = Path.Combine(shadowPath, name + ".dll");
                }

                // Returning null instead of a failure drops the file from the results entirely.
                if (!File.Exists(dllPath))
                    return null;

                // Exceptions from loading or from VerifyAssembly fall into the catch blocks below.
                // Those still report the manifest version if it was already read.
                var asm = Assembly.LoadFrom(dllPath);
                VerifyAssembly(asm, coreAssemblyName, minimumAllowedVersion);

                var asmName = asm.GetName();
                return ExtensionLoadResult.FromSuccessfulLoad(bmxFileName, dllPath, asmName.Version, asmName.Name, ExtensionVersion.TryParse(manifest?.Version));
            }
            catch (ReflectionTypeLoadException rtlex)
            {
                // A ReflectionTypeLoadException is reported as its individual loader exceptions
                // rather than as the wrapper.
                return ExtensionLoadResult.FromFailedLoad(
                    bmxFileName,
                    dllPath,
                    ExtensionVersion.TryParse(manifest?.Version),
                    rtlex.LoaderExceptions
                );
            }
            catch (Exception ex)
            {
                return ExtensionLoadResult.FromFailedLoad(
                    bmxFileName,
                    dllPath,
                    ExtensionVersion.TryParse(manifest?.Version),
                    new[] { ex }
                );
            }
        }

        /// <summary>
        /// Three checks run in order, and the first one that fails throws. All of them compare
        /// against the version of the running core assembly.
        /// </summary>
        private static void VerifyAssembly(Assembly asm, AssemblyName coreAssemblyName, Version minimumAllowedVersion)
        {
            Version coreVersion = coreAssemblyName.Version;

            // check for deprecated versions
            var deprecatedAttribute = AhReflection.GetCustomAttribute<DeprecatedInVersionAttribute>(asm);
            // A deprecation attribute throws only when ErrorIfUsed is set. Example:
            // DeprecatedVersion 5.0 with core 5.2 throws if ErrorIfUsed, and otherwise passes.
            if (deprecatedAttribute != null && coreVersion >= deprecatedAttribute.DeprecatedVersion)
            {
                if (deprecatedAttribute.ErrorIfUsed)
                    throw new DeprecatedExtensionException(deprecatedAttribute.DeprecatedVersion, asm);
            }

            // check if extension supports the current version
            var requiredAttribute = AhReflection.GetCustomAttribute<RequiredVersionAttribute>(asm);
            // Example: MinimumVersion 6.0 with core 5.2 throws ExtensionNotSupportedException.
            if (requiredAttribute != null && coreVersion < requiredAttribute.MinimumVersion)
            {
                throw new ExtensionNotSupportedException(requiredAttribute.MinimumVersion);
            }

            // check if extension uses deprecated versions
            var referencedAssemblyCore = asm.GetReferencedAssemblies().Where(n => n.Name == coreAssemblyName.Name).FirstOrDefault();
            if (referencedAssemblyCore != null && referencedAssemblyCore.Version < minimumAllowedVersion)
            {
                throw new DeprecatedExtensionException(minimumAllowedVersion, asm);
            }
        }

        /// <summary>
        /// Returns true only when the folder holds exactly the archive's file entries, excluding
        /// SDK-named ones, each with the same size and write time.
        /// </summary>
        private static bool IsUpToDate(string zipFileName, string directoryRoot, IEnumerable<AssemblyName> sdkAssemblyNames)
        {
            if (!Directory.Exists(directoryRoot))
                return false;

            using (var zip = ZipFile.OpenRead(zipFileName))
            {
                var zipFiles = new Dictionary<string, ZipArchiveEntry>(zip.Entries.Count, StringComparer.OrdinalIgnoreCase);

                foreach (var entry in zip.Entries)
                {
                    // Entries whose normalized name ends in "/" are directories and are skipped.
                    // Keys are matched ignoring case.
                    if (!entry.NormalizedFullName().EndsWith("/") && // .Count excludes directories, so count only files
                        IsNotSdkAssembly(entry, sdkAssemblyNames))
                    {
                        zipFiles[entry.NormalizedFullName()] = entry;
                    }
                }

                int existingFileCount = 0;
                // Adds one for the separator when the root lacks one, so Substring yields a
                // relative path. Example: "C:\t\Foo" has length 8, giving 9, and
                // "C:\t\Foo\package\Foo.dll" becomes "package/Foo.dll".
                var rootCount = directoryRoot.Length;

                if (!directoryRoot.EndsWith(@"\") && !directoryRoot.EndsWith(@"/"))
                    rootCount++;

                foreach (var file in Directory.EnumerateFiles(directoryRoot, "*.*", SearchOption.AllDirectories))
                {
                    // Backslashes are turned into forward slashes to match the archive's entry
                    // naming.
                    var relativeName = file.Substring(rootCount).Replace('\\', '/');

                    ZipArchiveEntry zipEntry;
                    // Any file on disk that is not a kept archive entry, such as a leftover
                    // SDK-named file, forces re-extraction.
                    if (!zipFiles.TryGetValue(relativeName, out zipEntry))
                    {
                        // not even in the zip :(
                        return false;
                    }

                    var fileInfo = FileEx.GetInfo(file);
                    // Size and time must match exactly. The entry time is taken as
                    // DateTimeOffset.DateTime, which drops the offset, and any difference forces
                    // re-extraction.
                    if (fileInfo.Size != zipEntry.Length || fileInfo.LastWriteTimeUtc != zipEntry.LastWriteTime.DateTime)
                    {
                        // size or modification has changed
                        return false;
                    }

                    existingFileCount++;
                }

                // Every disk file has already matched an entry, so equal counts mean no archive
                // entry is missing from disk.
                if (existingFileCount != zipFiles.Count)
                {
                    // destination directory doesn't contain all the files, so a copy is in order
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Compares base names ignoring case. With SDK name "Core", both "package/Core.dll" and
        /// "Core.xml" are excluded. An empty SDK list excludes nothing.
        /// </summary>
        private static bool IsNotSdkAssembly(ZipArchiveEntry zipEntry, IEnumerable<AssemblyName> sdkAssemblyNames)
        {
            string zipEntryName = Path.GetFileNameWithoutExtension(zipEntry.Name);
            foreach (var sdkAssemblyName in sdkAssemblyNames)
            {
                if (string.Equals(sdkAssemblyName.Name, zipEntryName, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            return true;
        }
    }
}
