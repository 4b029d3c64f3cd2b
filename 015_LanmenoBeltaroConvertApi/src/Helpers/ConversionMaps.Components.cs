/*
 * Fills the shared components collection with pairs that link each component name under
 * Lanmeno.Beltaro.Components to a provider name under Lanmeno.Beltaro.Plugins.
 * PopulateComponentsMap does all of the work. It adds literal key and value strings one Add call
 * at a time, and part way through it passes the same collection to
 * GoogleSheetsConversionMaps.AddGoogleSheetsComponentsMappings so the Google Sheets pairs land in
 * it too. Nothing is read, cleared or checked before adding. Most pairs follow a few renaming
 * patterns, but several also move, re-case or rename segments, so every value has to be written
 * out in full rather than derived from its key.
 */
using Lanmeno.Beltaro.Domain;

namespace Lanmeno.Beltaro.Convert.Api.Helpers
{
    internal static partial class ConversionMaps
    {
        /// <summary>
        /// Its whole result is its effect on components: it takes no arguments and returns nothing.
        /// It adds every pair without first looking at what the collection already holds, so a
        /// second call would offer each key again, and what happens then depends on how components
        /// treats a key it already has. Keys are literal text. Changing the spelling of a key
        /// changes which component name it stands for, even if the value stays the same.
        /// </summary>
        private static void PopulateComponentsMap()
        {
            // Compression keys name the operation directly after the area. The value swaps
            // Components for Plugins and appends .Provider, so Components.Compression.Unzip
            // becomes Plugins.Compression.Unzip.Provider. The Zip entry has the same shape.
            components.Add("Lanmeno.Beltaro.Components.Compression.Unzip", "Lanmeno.Beltaro.Plugins.Compression.Unzip.Provider");
            components.Add("Lanmeno.Beltaro.Components.Compression.Zip", "Lanmeno.Beltaro.Plugins.Compression.Zip.Provider");
            // This key repeats the component name, CreateECDSAKeys.CreateECDSAKeys. On the plugin
            // side the name appears once, the acronym is re-cased from ECDSA to Ecdsa, and
            // .Provider is appended, giving Plugins.Cryptography.CreateEcdsaKeys.Provider.
            components.Add("Lanmeno.Beltaro.Components.Cryptography.CreateECDSAKeys.CreateECDSAKeys", "Lanmeno.Beltaro.Plugins.Cryptography.CreateEcdsaKeys.Provider");
            // Token creation moves into a Jwt grouping on the plugin side, so the value is one
            // segment deeper than the key. Cryptography.CreateJWT.CreateJWT becomes
            // Cryptography.Jwt.CreateJwt.Provider: the repeated name collapses and JWT is re-cased
            // to Jwt in both places.
            components.Add("Lanmeno.Beltaro.Components.Cryptography.CreateJWT.CreateJWT", "Lanmeno.Beltaro.Plugins.Cryptography.Jwt.CreateJwt.Provider");
            // Decrypt and Encrypt each gain an Encryption segment in the value. Their keys sit
            // under separate Decrypt and Encrypt namespaces, but both providers end up side by
            // side under Plugins.Cryptography.Encryption.
            components.Add("Lanmeno.Beltaro.Components.Cryptography.Decrypt.Decrypt", "Lanmeno.Beltaro.Plugins.Cryptography.Encryption.Decrypt.Provider");
            components.Add("Lanmeno.Beltaro.Components.Cryptography.Encrypt.Encrypt", "Lanmeno.Beltaro.Plugins.Cryptography.Encryption.Encrypt.Provider");
            // Signature generation gains an EcdsaSignature grouping and re-cases ECDSA wherever it
            // appears. GenerateECDSASignature.GenerateECDSASignature becomes
            // EcdsaSignature.GenerateEcdsaSignature.Provider. The verification entry further down
            // uses the same grouping.
            components.Add("Lanmeno.Beltaro.Components.Cryptography.GenerateECDSASignature.GenerateECDSASignature", "Lanmeno.Beltaro.Plugins.Cryptography.EcdsaSignature.GenerateEcdsaSignature.Provider");
            // The hash, HMAC and random-number keys have no repeated class segment. Their values
            // only swap the prefix, re-case HMAC to Hmac where it occurs, and append .Provider.
            // For example, Cryptography.GenerateHMAC becomes Cryptography.GenerateHmac.Provider.
            components.Add("Lanmeno.Beltaro.Components.Cryptography.GenerateHash", "Lanmeno.Beltaro.Plugins.Cryptography.GenerateHash.Provider");
            components.Add("Lanmeno.Beltaro.Components.Cryptography.GenerateHMAC", "Lanmeno.Beltaro.Plugins.Cryptography.GenerateHmac.Provider");
            components.Add("Lanmeno.Beltaro.Components.Cryptography.GenerateRandom", "Lanmeno.Beltaro.Plugins.Cryptography.GenerateRandom.Provider");
            // Verification maps into the EcdsaSignature grouping used for generation. Both
            // signature providers therefore resolve under Plugins.Cryptography.EcdsaSignature,
            // even though their keys sit in separate namespaces.
            components.Add("Lanmeno.Beltaro.Components.Cryptography.VerifyECDSASignature.VerifyECDSASignature", "Lanmeno.Beltaro.Plugins.Cryptography.EcdsaSignature.VerifyEcdsaSignature.Provider");
            // This follows the CreateJWT pattern. The repeated VerifyJWT segment collapses to one
            // re-cased VerifyJwt under the Jwt grouping, giving
            // Plugins.Cryptography.Jwt.VerifyJwt.Provider.
            components.Add("Lanmeno.Beltaro.Components.Cryptography.VerifyJWT.VerifyJWT", "Lanmeno.Beltaro.Plugins.Cryptography.Jwt.VerifyJwt.Provider");
            // This key already ends in .Provider. The value is the key with Components replaced by
            // Plugins and nothing else changed.
            components.Add("Lanmeno.Beltaro.Components.CSharp.CSharpFunction.Provider", "Lanmeno.Beltaro.Plugins.CSharp.CSharpFunction.Provider");
            // The Database keys repeat their class name, as in BeginTransaction.BeginTransaction.
            // The value keeps one copy and appends .Provider. Unlike the ECDSA, JWT and FTP
            // entries, acronym casing is left as written, so ExecuteSQL stays ExecuteSQL in the
            // value.
            components.Add("Lanmeno.Beltaro.Components.Database.BeginTransaction.BeginTransaction", "Lanmeno.Beltaro.Plugins.Database.BeginTransaction.Provider");
            components.Add("Lanmeno.Beltaro.Components.Database.DbBulkCopy.DbBulkCopy", "Lanmeno.Beltaro.Plugins.Database.DbBulkCopy.Provider");
            components.Add("Lanmeno.Beltaro.Components.Database.ExecuteSQL.ExecuteSQL", "Lanmeno.Beltaro.Plugins.Database.ExecuteSQL.Provider");
            components.Add("Lanmeno.Beltaro.Components.Database.ExecuteStoredProcedure.ExecuteStoredProcedure", "Lanmeno.Beltaro.Plugins.Database.ExecuteStoredProcedure.Provider");
            // The MongoDB keys sit directly under Components.MongoDB, but their values move under
            // Plugins.Database.MongoDB. As a result the MongoDB read and write providers share the
            // Database grouping with the transaction, bulk-copy and SQL providers.
            components.Add("Lanmeno.Beltaro.Components.MongoDB.MongoDBRead", "Lanmeno.Beltaro.Plugins.Database.MongoDB.MongoDBRead.Provider");
            components.Add("Lanmeno.Beltaro.Components.MongoDB.MongoDBWrite", "Lanmeno.Beltaro.Plugins.Database.MongoDB.MongoDBWrite.Provider");
            // ReadEmail repeats its class segment and collapses to ReadEmail.Provider. SendEmail,
            // on the next line, has no repeated segment and only gains .Provider. Both end under
            // Plugins.Email.
            components.Add("Lanmeno.Beltaro.Components.Email.ReadEmail.ReadEmail", "Lanmeno.Beltaro.Plugins.Email.ReadEmail.Provider");
            components.Add("Lanmeno.Beltaro.Components.Email.SendEmail", "Lanmeno.Beltaro.Plugins.Email.SendEmail.Provider");
            // The three Excel entries use the repeated-segment rule. Excel.ExcelOpen.ExcelOpen
            // becomes Excel.ExcelOpen.Provider, and ExcelRead and ExcelWrite are reduced the same
            // way.
            components.Add("Lanmeno.Beltaro.Components.Excel.ExcelOpen.ExcelOpen", "Lanmeno.Beltaro.Plugins.Excel.ExcelOpen.Provider");
            components.Add("Lanmeno.Beltaro.Components.Excel.ExcelRead.ExcelRead", "Lanmeno.Beltaro.Plugins.Excel.ExcelRead.Provider");
            components.Add("Lanmeno.Beltaro.Components.Excel.ExcelWrite.ExcelWrite", "Lanmeno.Beltaro.Plugins.Excel.ExcelWrite.Provider");
            // The binary file keys put the operation name directly under Components.File, with no
            // class segment. Their values only swap the prefix and add .Provider.
            components.Add("Lanmeno.Beltaro.Components.File.BinaryFileRead", "Lanmeno.Beltaro.Plugins.File.BinaryFileRead.Provider");
            components.Add("Lanmeno.Beltaro.Components.File.BinaryFileWrite", "Lanmeno.Beltaro.Plugins.File.BinaryFileWrite.Provider");
            // This key has an extra FileExists segment before CreateTempFileProvider, and the
            // value keeps only CreateTempFile.Provider. The match is made on the whole key text,
            // so only a component name carrying that same segment path reaches this provider.
            components.Add("Lanmeno.Beltaro.Components.File.CreateTempFile.FileExists.CreateTempFileProvider", "Lanmeno.Beltaro.Plugins.File.CreateTempFile.Provider");
            // The directory operation keys end in a class named after the operation plus Provider,
            // such as DirectoryCopy.DirectoryCopyProvider. The value drops that class name and
            // keeps a plain .Provider under the same operation segment, giving
            // File.DirectoryCopy.Provider.
            components.Add("Lanmeno.Beltaro.Components.File.DirectoryCopy.DirectoryCopyProvider", "Lanmeno.Beltaro.Plugins.File.DirectoryCopy.Provider");
            components.Add("Lanmeno.Beltaro.Components.File.DirectoryCreate.DirectoryCreateProvider", "Lanmeno.Beltaro.Plugins.File.DirectoryCreate.Provider");
            components.Add("Lanmeno.Beltaro.Components.File.DirectoryDelete.DirectoryDeleteProvider", "Lanmeno.Beltaro.Plugins.File.DirectoryDelete.Provider");
            components.Add("Lanmeno.Beltaro.Components.File.DirectoryExists.DirectoryExistsProvider", "Lanmeno.Beltaro.Plugins.File.DirectoryExists.Provider");
            components.Add("Lanmeno.Beltaro.Components.File.DirectoryList.DirectoryListProvider", "Lanmeno.Beltaro.Plugins.File.DirectoryList.Provider");
            components.Add("Lanmeno.Beltaro.Components.File.DirectoryMove.DirectoryMoveProvider", "Lanmeno.Beltaro.Plugins.File.DirectoryMove.Provider");
            // DirectoryWatch has no class segment, unlike the directory entries before it. Its
            // value is simply the same path under Plugins with .Provider appended.
            components.Add("Lanmeno.Beltaro.Components.File.DirectoryWatch", "Lanmeno.Beltaro.Plugins.File.DirectoryWatch.Provider");
            // The file copy, delete, exists and move entries are trimmed the same way as the
            // directory entries. File.FileCopy.FileCopyProvider becomes File.FileCopy.Provider,
            // and the others follow by name.
            components.Add("Lanmeno.Beltaro.Components.File.FileCopy.FileCopyProvider", "Lanmeno.Beltaro.Plugins.File.FileCopy.Provider");
            components.Add("Lanmeno.Beltaro.Components.File.FileDelete.FileDeleteProvider", "Lanmeno.Beltaro.Plugins.File.FileDelete.Provider");
            components.Add("Lanmeno.Beltaro.Components.File.FileExists.FileExistsProvider", "Lanmeno.Beltaro.Plugins.File.FileExists.Provider");
            // FileList's key already ends in .Provider, so only the swap from Components to
            // Plugins applies.
            components.Add("Lanmeno.Beltaro.Components.File.FileList.Provider", "Lanmeno.Beltaro.Plugins.File.FileList.Provider");
            components.Add("Lanmeno.Beltaro.Components.File.FileMove.FileMoveProvider", "Lanmeno.Beltaro.Plugins.File.FileMove.Provider");
            // FileOpen repeats its name, as the Excel and Database keys do, and collapses to a
            // single FileOpen segment followed by .Provider.
            components.Add("Lanmeno.Beltaro.Components.File.FileOpen.FileOpen", "Lanmeno.Beltaro.Plugins.File.FileOpen.Provider");
            // Robocopy sits directly under Components.File with no class segment. Its value adds
            // .Provider under Plugins.File.
            components.Add("Lanmeno.Beltaro.Components.File.Robocopy", "Lanmeno.Beltaro.Plugins.File.Robocopy.Provider");
            // Text file read and write repeat the class segment and collapse to
            // TextFileRead.Provider and TextFileWrite.Provider.
            components.Add("Lanmeno.Beltaro.Components.File.TextFileRead.TextFileRead", "Lanmeno.Beltaro.Plugins.File.TextFileRead.Provider");
            components.Add("Lanmeno.Beltaro.Components.File.TextFileWrite.TextFileWrite", "Lanmeno.Beltaro.Plugins.File.TextFileWrite.Provider");
            // The FTP keys spell the area in capitals, while their values use Ftp. Because keys
            // and values are separate literals, the casing change exists only in the values.
            // Same-named operations stay apart because the area segment differs:
            // File.DirectoryCreate and FTP.DirectoryCreate are distinct keys that reach distinct
            // providers.
            components.Add("Lanmeno.Beltaro.Components.FTP.DirectoryCreate.DirectoryCreate", "Lanmeno.Beltaro.Plugins.Ftp.DirectoryCreate.Provider");
            components.Add("Lanmeno.Beltaro.Components.FTP.DirectoryDelete.DirectoryDelete", "Lanmeno.Beltaro.Plugins.Ftp.DirectoryDelete.Provider");
            components.Add("Lanmeno.Beltaro.Components.FTP.DirectoryExists.DirectoryExists", "Lanmeno.Beltaro.Plugins.Ftp.DirectoryExists.Provider");
            components.Add("Lanmeno.Beltaro.Components.FTP.FileDelete.FileDelete", "Lanmeno.Beltaro.Plugins.Ftp.FileDelete.Provider");
            components.Add("Lanmeno.Beltaro.Components.FTP.FileExists.FileExists", "Lanmeno.Beltaro.Plugins.Ftp.FileExists.Provider");
            components.Add("Lanmeno.Beltaro.Components.FTP.FileMove.FileMove", "Lanmeno.Beltaro.Plugins.Ftp.FileMove.Provider");
            // The transfer and listing entries also re-case the acronym inside the operation name.
            // FTP.FTPDownload.FTPDownload becomes Ftp.FtpDownload.Provider, and FTPList and
            // FTPUpload are converted the same way.
            components.Add("Lanmeno.Beltaro.Components.FTP.FTPDownload.FTPDownload", "Lanmeno.Beltaro.Plugins.Ftp.FtpDownload.Provider");
            components.Add("Lanmeno.Beltaro.Components.FTP.FTPList.FTPList", "Lanmeno.Beltaro.Plugins.Ftp.FtpList.Provider");
            components.Add("Lanmeno.Beltaro.Components.FTP.FTPUpload.FTPUpload", "Lanmeno.Beltaro.Plugins.Ftp.FtpUpload.Provider");
            // The Google Drive function keys nest as Plugin.Functions, then resource, then
            // operation, then the operation name again. The value keeps the same path, drops the
            // repeated operation name and ends in .Provider. So About.Get.Get becomes
            // Plugins.GoogleDrive.Plugin.Functions.About.Get.Provider.
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.About.Get.Get", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.About.Get.Provider");
            // The Changes entries follow the same rule: GetStartPageToken.GetStartPageToken and
            // List.List each shrink to one segment before .Provider.
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.Changes.GetStartPageToken.GetStartPageToken", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.Changes.GetStartPageToken.Provider");
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.Changes.List.List", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.Changes.List.Provider");
            // Comments map five operations: Create, Delete, Get, List and Update. Their keys
            // differ only in the operation segment. The Comments segment is what keeps them apart
            // from the identically named operations on Files, Permissions and Replies.
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.Comments.Create.Create", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.Comments.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.Comments.Delete.Delete", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.Comments.Delete.Provider");
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.Comments.Get.Get", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.Comments.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.Comments.List.List", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.Comments.List.Provider");
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.Comments.Update.Update", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.Comments.Update.Provider");
            // Files reuses the Copy, Create, Delete, Get, List and Update names. Each key is still
            // unique because Files appears in its path. Files.Get.Get and Comments.Get.Get
            // therefore lead to two different provider names.
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.Files.Copy.Copy", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.Files.Copy.Provider");
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.Files.Create.Create", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.Files.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.Files.Delete.Delete", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.Files.Delete.Provider");
            // EmptyTrash, Export and GenerateIds are Files operations with no counterpart on the
            // other resources. They use the same collapse-and-append rule, giving for example
            // Files.EmptyTrash.Provider.
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.Files.EmptyTrash.EmptyTrash", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.Files.EmptyTrash.Provider");
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.Files.Export.Export", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.Files.Export.Provider");
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.Files.GenerateIds.GenerateIds", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.Files.GenerateIds.Provider");
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.Files.Get.Get", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.Files.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.Files.List.List", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.Files.List.Provider");
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.Files.Update.Update", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.Files.Update.Provider");
            // Permissions use the same five-operation set as Comments and are mapped with the same
            // collapse of the repeated operation segment.
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.Permissions.Create.Create", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.Permissions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.Permissions.Delete.Delete", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.Permissions.Delete.Provider");
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.Permissions.Get.Get", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.Permissions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.Permissions.List.List", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.Permissions.List.Provider");
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.Permissions.Update.Update", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.Permissions.Update.Provider");
            // Replies also cover Create, Delete, Get, List and Update, and each maps to its own
            // provider under Functions.Replies.
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.Replies.Create.Create", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.Replies.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.Replies.Delete.Delete", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.Replies.Delete.Provider");
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.Replies.Get.Get", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.Replies.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.Replies.List.List", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.Replies.List.Provider");
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.Replies.Update.Update", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.Replies.Update.Provider");
            // Revisions map four operations (Delete, Get, List and Update) using the same
            // collapse-and-append rule.
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.Revisions.Delete.Delete", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.Revisions.Delete.Provider");
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.Revisions.Get.Get", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.Revisions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.Revisions.List.List", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.Revisions.List.Provider");
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Functions.Revisions.Update.Update", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Functions.Revisions.Update.Provider");
            // The Google Drive type keys end in a DataType suffix and map to names ending in Data
            // rather than .Provider. ContentHintsDataType becomes Types.ContentHintsData, and
            // ThumbnailDataType becomes Types.ThumbnailData.
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Types.ContentHintsDataType", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Types.ContentHintsData");
            components.Add("Lanmeno.Beltaro.Components.GoogleDrive.Plugin.Types.ThumbnailDataType", "Lanmeno.Beltaro.Plugins.GoogleDrive.Plugin.Types.ThumbnailData");

            // The Google Sheets pairs come from a separate helper that receives this same
            // components collection, so its keys share one key space with every literal here.
            // Because the call sits at this point, its entries are added after the Google Drive
            // pairs and before the Json pairs.
            GoogleSheetsConversionMaps.AddGoogleSheetsComponentsMappings(components);

            // The Json reader and writer keys have no class segment. Their values are the same
            // area and name under Plugins with .Provider appended.
            components.Add("Lanmeno.Beltaro.Components.Json.JsonReader", "Lanmeno.Beltaro.Plugins.Json.JsonReader.Provider");
            components.Add("Lanmeno.Beltaro.Components.Json.JsonWriter", "Lanmeno.Beltaro.Plugins.Json.JsonWriter.Provider");
            // KafkaService repeats its class name and collapses to KafkaService.Provider under
            // Plugins.Kafka.
            components.Add("Lanmeno.Beltaro.Components.Kafka.KafkaService.KafkaService", "Lanmeno.Beltaro.Plugins.Kafka.KafkaService.Provider");
            // AddWatermark's key ends in AddWatermarkProvider, which is trimmed to a plain
            // Provider. The Pdf keys after it already end in .Provider.
            components.Add("Lanmeno.Beltaro.Components.Pdf.AddWatermark.AddWatermarkProvider", "Lanmeno.Beltaro.Plugins.Pdf.AddWatermark.Provider");
            // From ChangeProtection through Split, each key already ends in .Provider. The value
            // differs from the key only in Components versus Plugins, so
            // Components.Pdf.Split.Provider maps to Plugins.Pdf.Split.Provider.
            components.Add("Lanmeno.Beltaro.Components.Pdf.ChangeProtection.Provider", "Lanmeno.Beltaro.Plugins.Pdf.ChangeProtection.Provider");
            components.Add("Lanmeno.Beltaro.Components.Pdf.Concatenate.Provider", "Lanmeno.Beltaro.Plugins.Pdf.Concatenate.Provider");
            components.Add("Lanmeno.Beltaro.Components.Pdf.FillForm.Provider", "Lanmeno.Beltaro.Plugins.Pdf.FillForm.Provider");
            components.Add("Lanmeno.Beltaro.Components.Pdf.Read.Provider", "Lanmeno.Beltaro.Plugins.Pdf.Read.Provider");
            components.Add("Lanmeno.Beltaro.Components.Pdf.Sign.Provider", "Lanmeno.Beltaro.Plugins.Pdf.Sign.Provider");
            components.Add("Lanmeno.Beltaro.Components.Pdf.Split.Provider", "Lanmeno.Beltaro.Plugins.Pdf.Split.Provider");
            // The QuickBooks function keys end in a class named after the verb and entity plus
            // Provider, and the value replaces that class with .Provider.
            // Account.Functions.Create.CreateAccountProvider becomes
            // Account.Functions.Create.Provider under Plugins.QuickBooks.Entities.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Account.Functions.Create.CreateAccountProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Account.Functions.Create.Provider");
            // Get keys use a plural class name, GetAccountsProvider, yet still map to
            // Functions.Get.Provider. Whether the class name was singular or plural makes no
            // difference to the value.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Account.Functions.Get.GetAccountsProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Account.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Account.Functions.Update.UpdateAccountProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Account.Functions.Update.Provider");
            // The QuickBooks type keys end in the entity name plus Provider. The value splits that
            // into an entity segment followed by .Provider, so Types.AccountProvider becomes
            // Types.Account.Provider.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Account.Types.AccountProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Account.Types.Account.Provider");
            // Attachable has six functions: Download and Upload alongside Create, Delete, Get and
            // Update. Each collapses its class name, for example DownloadAttachableProvider to
            // Download.Provider.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Attachable.Functions.Create.CreateAttachableProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Attachable.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Attachable.Functions.Delete.DeleteAttachableProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Attachable.Functions.Delete.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Attachable.Functions.Download.DownloadAttachableProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Attachable.Functions.Download.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Attachable.Functions.Get.GetAttachablesProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Attachable.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Attachable.Functions.Update.UpdateAttachableProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Attachable.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Attachable.Functions.Upload.UploadAttachableProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Attachable.Functions.Upload.Provider");
            // The Attachable type key splits its class name as the other QuickBooks types do,
            // giving Types.Attachable.Provider.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Attachable.Types.AttachableProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Attachable.Types.Attachable.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Attachable.Types.AttachableReferenceProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Attachable.Types.Attachable.Provider");
            // Bill maps Create, Delete, Get and Update. Each function class name is reduced to
            // Functions.Verb.Provider under Entities.Bill.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Bill.Functions.Create.CreateBillProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Bill.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Bill.Functions.Delete.DeleteBillProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Bill.Functions.Delete.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Bill.Functions.Get.GetBillsProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Bill.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Bill.Functions.Update.UpdateBillProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Bill.Functions.Update.Provider");
            // BillProvider splits into Bill.Provider under Entities.Bill.Types.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Bill.Types.BillProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Bill.Types.Bill.Provider");
            // BillPayment has the same four-function layout as Bill. The compound entity name
            // stays intact as a single segment in both key and value.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.BillPayment.Functions.Create.CreateBillPaymentProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.BillPayment.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.BillPayment.Functions.Delete.DeleteBillPaymentProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.BillPayment.Functions.Delete.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.BillPayment.Functions.Get.GetBillPaymentsProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.BillPayment.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.BillPayment.Functions.Update.UpdateBillPaymentProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.BillPayment.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.BillPayment.Types.BillPaymentProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.BillPayment.Types.BillPayment.Provider");
            // CheckPaymentProvider also appears under RefundReceipt, and CreditCardPaymentProvider
            // under Payment and SalesReceipt. Only the entity segment keeps these keys apart, and
            // each maps into its own entity's Types namespace, here
            // BillPayment.Types.CheckPayment.Provider.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.BillPayment.Types.CheckPaymentProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.BillPayment.Types.CheckPayment.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.BillPayment.Types.CreditCardPaymentProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.BillPayment.Types.CreditCardPayment.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Budget.Functions.Get.GetBudgetsProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Budget.Functions.Get.GetBudgetsProvider");
            // The Budget type entries split BudgetDetailProvider and BudgetProvider into
            // BudgetDetail.Provider and Budget.Provider under Budget.Types.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Budget.Types.BudgetDetailProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Budget.Types.BudgetDetail.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Budget.Types.BudgetProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Budget.Types.Budget.Provider");
            // Class maps Create, Get and Update. Its Get key uses the plural GetClassesProvider,
            // which still reduces to Get.Provider.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Class.Functions.Create.CreateClassProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Class.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Class.Functions.Get.GetClassesProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Class.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Class.Functions.Update.UpdateClassProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Class.Functions.Update.Provider");
            // Class.Types.ClassProvider becomes Class.Types.Class.Provider under the same split
            // rule.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Class.Types.ClassProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Class.Types.Class.Provider");
            // The shared QuickBooks shapes (custom field, physical address and reference) live
            // under Entities.Common. Common stays as the entity segment in each value, so
            // CustomFieldProvider becomes Common.Types.CustomField.Provider.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Common.Types.CustomFieldProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Common.Types.CustomField.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Common.Types.PhysicalAddressProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Common.Types.PhysicalAddress.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Common.Types.ReferenceProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Common.Types.Reference.Provider");
            // CompanyInfo maps Get and Update. Its Get class name is singular,
            // GetCompanyInfoProvider, and still becomes Functions.Get.Provider.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.CompanyInfo.Functions.Get.GetCompanyInfoProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.CompanyInfo.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.CompanyInfo.Functions.Update.UpdateCompanyInfoProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.CompanyInfo.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.CompanyInfo.Types.CompanyInfoProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.CompanyInfo.Types.CompanyInfo.Provider");
            // NameValueProvider appears both here and under Preferences. Each maps to its own
            // entity's Types.NameValue.Provider, so the two never share an entry.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.CompanyInfo.Types.NameValueProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.CompanyInfo.Types.NameValue.Provider");
            // CreditMemo maps Create, Delete, Get and Update, plus a CreditMemo type entry, all
            // following the function and type rules used above.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.CreditMemo.Functions.Create.CreateCreditMemoProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.CreditMemo.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.CreditMemo.Functions.Delete.DeleteCreditMemoProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.CreditMemo.Functions.Delete.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.CreditMemo.Functions.Get.GetCreditMemosProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.CreditMemo.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.CreditMemo.Functions.Update.UpdateCreditMemoProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.CreditMemo.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.CreditMemo.Types.CreditMemoProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.CreditMemo.Types.CreditMemo.Provider");
            // Customer maps Create, Get and Update and a single Customer type.
            // GetCustomersProvider collapses to Get.Provider.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Customer.Functions.Create.CreateCustomerProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Customer.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Customer.Functions.Get.GetCustomersProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Customer.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Customer.Functions.Update.UpdateCustomerProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Customer.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Customer.Types.CustomerProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Customer.Types.Customer.Provider");
            // Department has the same three-function layout as Customer, plus its type.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Department.Functions.Create.CreateDepartmentProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Department.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Department.Functions.Get.GetDepartmentsProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Department.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Department.Functions.Update.UpdateDepartmentProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Department.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Department.Types.DepartmentProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Department.Types.Department.Provider");
            // Deposit adds Delete to the create, get and update set. DeleteDepositProvider becomes
            // Deposit.Functions.Delete.Provider.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Deposit.Functions.Create.CreateDepositProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Deposit.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Deposit.Functions.Delete.DeleteDepositProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Deposit.Functions.Delete.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Deposit.Functions.Get.GetDepositsProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Deposit.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Deposit.Functions.Update.UpdateDepositProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Deposit.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Deposit.Types.DepositProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Deposit.Types.Deposit.Provider");
            // The QuickBooks Employee keys differ from the Xero Employee keys further down by the
            // QuickBooks segment. The two sets of employee entries never share a key or a value.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Employee.Functions.Create.CreateEmployeeProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Employee.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Employee.Functions.Get.GetEmployeesProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Employee.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Employee.Functions.Update.UpdateEmployeeProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Employee.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Employee.Types.EmployeeProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Employee.Types.Employee.Provider");
            // Estimate maps Create, Delete, Get and Update, plus its type.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Estimate.Functions.Create.CreateEstimateProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Estimate.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Estimate.Functions.Delete.DeleteEstimateProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Estimate.Functions.Delete.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Estimate.Functions.Get.GetEstimatesProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Estimate.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Estimate.Functions.Update.UpdateEstimateProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Estimate.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Estimate.Types.EstimateProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Estimate.Types.Estimate.Provider");
            // Invoice has five functions: Create, Delete, Get, Update and Void.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Invoice.Functions.Create.CreateInvoiceProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Invoice.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Invoice.Functions.Delete.DeleteInvoiceProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Invoice.Functions.Delete.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Invoice.Functions.Get.GetInvoicesProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Invoice.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Invoice.Functions.Update.UpdateInvoiceProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Invoice.Functions.Update.Provider");
            // Void is trimmed like the other functions, so VoidInvoiceProvider becomes
            // Invoice.Functions.Void.Provider. Payment and SalesReceipt use the same Void shape.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Invoice.Functions.Void.VoidInvoiceProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Invoice.Functions.Void.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Invoice.Types.InvoiceProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Invoice.Types.Invoice.Provider");
            // Item maps Create, Get and Update and one Item type.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Item.Functions.Create.CreateItemProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Item.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Item.Functions.Get.GetItemsProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Item.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Item.Functions.Update.UpdateItemProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Item.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Item.Types.ItemProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Item.Types.Item.Provider");
            // JournalCode maps Create and Get and a JournalCode type.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.JournalCode.Functions.Create.CreateJournalCodeProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.JournalCode.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.JournalCode.Functions.Get.GetJournalCodesProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.JournalCode.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.JournalCode.Types.JournalCodeProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.JournalCode.Types.JournalCode.Provider");
            // The Get key for JournalEntry is GetJournalEntriesProvider, whose plural ending
            // differs from the entity name. It still reduces to Functions.Get.Provider, so the
            // spelling of the class name never reaches the value.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.JournalEntry.Functions.Create.CreateJournalEntryProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.JournalEntry.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.JournalEntry.Functions.Delete.DeleteJournalEntryProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.JournalEntry.Functions.Delete.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.JournalEntry.Functions.Get.GetJournalEntriesProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.JournalEntry.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.JournalEntry.Functions.Update.UpdateJournalEntryProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.JournalEntry.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.JournalEntry.Types.JournalEntryProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.JournalEntry.Types.JournalEntry.Provider");
            // Payment has Create, Delete, Get, Update and Void functions, each reduced to
            // Functions.Verb.Provider.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Payment.Functions.Create.CreatePaymentProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Payment.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Payment.Functions.Delete.DeletePaymentProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Payment.Functions.Delete.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Payment.Functions.Get.GetPaymentsProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Payment.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Payment.Functions.Update.UpdatePaymentProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Payment.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Payment.Functions.Void.VoidPaymentProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Payment.Functions.Void.Provider");
            // The Payment types include CreditCardPayment, CreditChargeInfo and
            // CreditChargeResponse. SalesReceipt defines types with the same names, and each set
            // maps under its own entity's Types namespace.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Payment.Types.CreditCardPaymentProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Payment.Types.CreditCardPayment.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Payment.Types.CreditChargeInfoProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Payment.Types.CreditChargeInfo.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Payment.Types.CreditChargeResponseProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Payment.Types.CreditChargeResponse.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Payment.Types.PaymentProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Payment.Types.Payment.Provider");
            // PaymentMethod keeps its compound name as the entity segment and maps Create, Get and
            // Update plus its type.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.PaymentMethod.Functions.Create.CreatePaymentMethodProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.PaymentMethod.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.PaymentMethod.Functions.Get.GetPaymentMethodsProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.PaymentMethod.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.PaymentMethod.Functions.Update.UpdatePaymentMethodProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.PaymentMethod.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.PaymentMethod.Types.PaymentMethodProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.PaymentMethod.Types.PaymentMethod.Provider");
            // The QuickBooks Pdf Get entry sits under Entities.Pdf and maps into the QuickBooks
            // plugin tree. It is separate from the top-level Pdf components mapped earlier.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Pdf.Functions.Get.GetPdfProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Pdf.Functions.Get.Provider");
            // Preferences maps Get and Update functions.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Preferences.Functions.Get.GetPreferencesProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Preferences.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Preferences.Functions.Update.UpdatePreferencesProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Preferences.Functions.Update.Provider");
            // Each preference sub-type splits its name into Types.Name.Provider. For example,
            // CurrencyPreferencesProvider becomes Preferences.Types.CurrencyPreferences.Provider.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Preferences.Types.CompanyAccountingPreferencesProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Preferences.Types.CompanyAccountingPreferences.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Preferences.Types.CurrencyPreferencesProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Preferences.Types.CurrencyPreferences.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Preferences.Types.EmailMessagesPreferencesProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Preferences.Types.EmailMessagesPreferences.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Preferences.Types.NameValueProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Preferences.Types.NameValue.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Preferences.Types.PreferencesProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Preferences.Types.Preferences.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Preferences.Types.ProductAndServicesPreferencesProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Preferences.Types.ProductAndServicesPreferences.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Preferences.Types.ReportPreferencesProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Preferences.Types.ReportPreferences.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Preferences.Types.SalesFormsPreferencesProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Preferences.Types.SalesFormsPreferences.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Preferences.Types.TaxPreferencesProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Preferences.Types.TaxPreferences.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Preferences.Types.TimeTrackingPreferencesProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Preferences.Types.TimeTrackingPreferences.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Preferences.Types.VendorAndPurchasesPreferencesProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Preferences.Types.VendorAndPurchasesPreferences.Provider");
            // Purchase maps Create, Delete, Get and Update.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Purchase.Functions.Create.CreatePurchaseProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Purchase.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Purchase.Functions.Delete.DeletePurchaseProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Purchase.Functions.Delete.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Purchase.Functions.Get.GetPurchasesProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Purchase.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Purchase.Functions.Update.UpdatePurchaseProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Purchase.Functions.Update.Provider");
            // The cash, check and credit card purchase types and the base Purchase type each get
            // their own provider under Purchase.Types, for example CashPurchase.Provider.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Purchase.Types.CashPurchaseProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Purchase.Types.CashPurchase.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Purchase.Types.CheckPurchaseProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Purchase.Types.CheckPurchase.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Purchase.Types.CreditCardPurchaseProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Purchase.Types.CreditCardPurchase.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Purchase.Types.PurchaseProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Purchase.Types.Purchase.Provider");
            // PurchaseOrder maps four functions and its type. The QuickBooks segment keeps these
            // entries apart from the Xero PurchaseOrder entries.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.PurchaseOrder.Functions.Create.CreatePurchaseOrderProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.PurchaseOrder.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.PurchaseOrder.Functions.Delete.DeletePurchaseOrderProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.PurchaseOrder.Functions.Delete.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.PurchaseOrder.Functions.Get.GetPurchaseOrdersProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.PurchaseOrder.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.PurchaseOrder.Functions.Update.UpdatePurchaseOrderProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.PurchaseOrder.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.PurchaseOrder.Types.PurchaseOrderProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.PurchaseOrder.Types.PurchaseOrder.Provider");
            // The Query functions ChangeDataCapture, Count and Get drop their class names like
            // other functions. GetQueryProvider becomes Query.Functions.Get.Provider.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Query.Functions.ChangeDataCapture.ChangeDataCaptureProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Query.Functions.ChangeDataCapture.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Query.Functions.Count.CountProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Query.Functions.Count.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Query.Functions.Get.GetQueryProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Query.Functions.Get.Provider");
            // RefundReceipt maps Create, Delete, Get and Update.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.RefundReceipt.Functions.Create.CreateRefundReceiptProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.RefundReceipt.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.RefundReceipt.Functions.Delete.DeleteRefundReceiptProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.RefundReceipt.Functions.Delete.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.RefundReceipt.Functions.Get.GetRefundReceiptsProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.RefundReceipt.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.RefundReceipt.Functions.Update.UpdateRefundReceiptProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.RefundReceipt.Functions.Update.Provider");
            // CheckPaymentProvider here maps to RefundReceipt.Types.CheckPayment.Provider. It is a
            // different key from the BillPayment entry with the same class name.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.RefundReceipt.Types.CheckPaymentProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.RefundReceipt.Types.CheckPayment.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.RefundReceipt.Types.RefundReceiptProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.RefundReceipt.Types.Provider");
            // The report function keys name the report twice, once as the namespace and once
            // inside the class, as in GetAccountListReport.GetAccountListReportProvider. The value
            // keeps the namespace and ends in .Provider.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Report.Functions.GetAccountListReport.GetAccountListReportProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Report.Functions.GetAccountListReport.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Report.Functions.GetAgedPayableDetailReport.GetAgedPayableDetailReportProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Report.Functions.GetAgedPayableDetailReport.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Report.Functions.GetAgedPayablesReport.GetAgedPayablesReportProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Report.Functions.GetAgedPayablesReport.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Report.Functions.GetAgedReceivableDetailReport.GetAgedReceivableDetailReportProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Report.Functions.GetAgedReceivableDetailReport.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Report.Functions.GetAgedReceivablesReport.GetAgedReceivablesReportProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Report.Functions.GetAgedReceivablesReport.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Report.Functions.GetBalanceSheetReport.GetBalanceSheetReportProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Report.Functions.GetBalanceSheetReport.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Report.Functions.GetCashFlowReport.GetCashFlowReportProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Report.Functions.GetCashFlowReport.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Report.Functions.GetClassSalesReport.GetClassSalesReportProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Report.Functions.GetClassSalesReport.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Report.Functions.GetCustomerBalanceDetailReport.GetCustomerBalanceDetailReportProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Report.Functions.GetCustomerBalanceDetailReport.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Report.Functions.GetCustomerBalanceReport.GetCustomerBalanceReportProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Report.Functions.GetCustomerBalanceReport.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Report.Functions.GetCustomerIncomeReport.GetCustomerIncomeReportProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Report.Functions.GetCustomerIncomeReport.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Report.Functions.GetCustomerSalesReport.GetCustomerSalesReportProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Report.Functions.GetCustomerSalesReport.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Report.Functions.GetDepartmentSalesReport.GetDepartmentSalesReportProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Report.Functions.GetDepartmentSalesReport.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Report.Functions.GetGeneralLedgerReport.GetGeneralLedgerReportProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Report.Functions.GetGeneralLedgerReport.Provider");
            // The FR-suffixed reports keep the suffix in both segments. GetGeneralLedgerReportFR
            // is therefore a key separate from GetGeneralLedgerReport and maps to its own
            // provider.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Report.Functions.GetGeneralLedgerReportFR.GetGeneralLedgerReportFRProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Report.Functions.GetGeneralLedgerReportFR.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Report.Functions.GetInventoryValuationSummaryReport.GetInventoryValuationSummaryReportProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Report.Functions.GetInventoryValuationSummaryReport.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Report.Functions.GetItemSalesReport.GetItemSalesReportProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Report.Functions.GetItemSalesReport.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Report.Functions.GetJournalReportFR.GetJournalReportFRProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Report.Functions.GetJournalReportFR.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Report.Functions.GetProfitAndLossDetailReport.GetProfitAndLossDetailReportProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Report.Functions.GetProfitAndLossDetailReport.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Report.Functions.GetProfitAndLossReport.GetProfitAndLossReportProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Report.Functions.GetProfitAndLossReport.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Report.Functions.GetTaxSummaryReportFR.GetTaxSummaryReportFRProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Report.Functions.GetTaxSummaryReportFR.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Report.Functions.GetTrialBalanceReport.GetTrialBalanceReportProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Report.Functions.GetTrialBalanceReport.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Report.Functions.GetVendorBalanceDetailReport.GetVendorBalanceDetailReportProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Report.Functions.GetVendorBalanceDetailReport.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Report.Functions.GetVendorBalanceReport.GetVendorBalanceReportProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Report.Functions.GetVendorBalanceReport.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Report.Functions.GetVendorExpensesReport.GetVendorExpensesReportProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Report.Functions.GetVendorExpensesReport.Provider");
            // The report type entries split the class name in the usual way: ColumnDataProvider
            // becomes Report.Types.ColumnData.Provider, and ColumnProvider becomes
            // Column.Provider.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Report.Types.ColumnDataProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Report.Types.ColumnData.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Report.Types.ColumnProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Report.Types.Column.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Report.Types.HeaderProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Report.Types.Provider");
            // ReportProvider and RowProvider use the same split, giving
            // Report.Types.Report.Provider and Report.Types.Row.Provider.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Report.Types.ReportProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Report.Types.Report.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Report.Types.RowProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Report.Types.Row.Provider");
            // SalesReceipt maps Create, Delete, Get, Update and Void.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.SalesReceipt.Functions.Create.CreateSalesReceiptProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.SalesReceipt.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.SalesReceipt.Functions.Delete.DeleteSalesReceiptProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.SalesReceipt.Functions.Delete.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.SalesReceipt.Functions.Get.GetSalesReceiptsProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.SalesReceipt.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.SalesReceipt.Functions.Update.UpdateSalesReceiptProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.SalesReceipt.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.SalesReceipt.Functions.Void.VoidSalesReceiptProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.SalesReceipt.Functions.Void.Provider");
            // The SalesReceipt types mirror the Payment types of the same names. Each is mapped
            // under SalesReceipt.Types, so for example CreditChargeInfoProvider here becomes
            // SalesReceipt.Types.CreditChargeInfo.Provider.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.SalesReceipt.Types.CreditCardPaymentProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.SalesReceipt.Types.CreditCardPayment.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.SalesReceipt.Types.CreditChargeInfoProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.SalesReceipt.Types.CreditChargeInfo.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.SalesReceipt.Types.CreditChargeResponseProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.SalesReceipt.Types.CreditChargeResponse.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.SalesReceipt.Types.SalesReceiptProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.SalesReceipt.Types.SalesReceipt.Provider");
            // TaxAgency maps Create and Get and its type. GetTaxAgenciesProvider reduces to
            // Get.Provider.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.TaxAgency.Functions.Create.CreateTaxAgencyProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.TaxAgency.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.TaxAgency.Functions.Get.GetTaxAgenciesProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.TaxAgency.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.TaxAgency.Types.TaxAgencyProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.TaxAgency.Types.TaxAgency.Provider");
            // TaxCode maps only a Get function. Its TaxRateDetail type shares its name with a
            // TaxService type, and the entity segment keeps the two apart.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.TaxCode.Functions.Get.GetTaxCodesProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.TaxCode.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.TaxCode.Types.TaxCodeProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.TaxCode.Types.TaxCode.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.TaxCode.Types.TaxRateDetailProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.TaxCode.Types.TaxRateDetail.Provider");
            // TaxRate maps a Get function and two types, EffectiveTaxRate and TaxRate.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.TaxRate.Functions.Get.GetTaxRatesProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.TaxRate.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.TaxRate.Types.EffectiveTaxRateProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.TaxRate.Types.EffectiveTaxRate.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.TaxRate.Types.TaxRateProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.TaxRate.Types.TaxRate.Provider");
            // TaxService maps a Create function. Its TaxRateDetailProvider maps to
            // TaxService.Types.TaxRateDetail.Provider, not to the TaxCode provider of the same
            // name.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.TaxService.Functions.Create.CreateTaxServiceProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.TaxService.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.TaxService.Types.TaxRateDetailProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.TaxService.Types.TaxRateDetail.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.TaxService.Types.TaxServiceProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.TaxService.Types.TaxService.Provider");
            // Term maps Create, Get and Update and its type.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Term.Functions.Create.CreateTermProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Term.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Term.Functions.Get.GetTermsProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Term.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Term.Functions.Update.UpdateTermProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Term.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Term.Types.TermProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Term.Types.Term.Provider");
            // TimeActivity maps Create, Delete, Get and Update. The plural Get class name,
            // GetTimeActivitiesProvider, reduces to Get.Provider.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.TimeActivity.Functions.Create.CreateTimeActivityProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.TimeActivity.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.TimeActivity.Functions.Delete.DeleteTimeActivityProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.TimeActivity.Functions.Delete.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.TimeActivity.Functions.Get.GetTimeActivitiesProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.TimeActivity.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.TimeActivity.Functions.Update.UpdateTimeActivityProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.TimeActivity.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.TimeActivity.Types.TimeActivityProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.TimeActivity.Types.TimeActivity.Provider");
            // The Transaction types are line and detail shapes. Each key has the form
            // Transaction.Types.NameProvider and each value Transaction.Types.Name.Provider, so
            // AccountBasedExpenseLineDetailProvider becomes
            // AccountBasedExpenseLineDetail.Provider.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Transaction.Types.AccountBasedExpenseLineDetailProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Transaction.Types.AccountBasedExpenseLineDetail.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Transaction.Types.DepositLineDetailProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Transaction.Types.DepositLineDetail.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Transaction.Types.DescriptionLineDetailProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Transaction.Types.DescriptionLineDetail.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Transaction.Types.DiscountLineDetailProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Transaction.Types.DiscountLineDetail.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Transaction.Types.DiscountOverrideProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Transaction.Types.DiscountOverride.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Transaction.Types.GroupLineDetailProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Transaction.Types.GroupLineDetail.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Transaction.Types.ItemBasedExpenseLineDetailProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Transaction.Types.ItemBasedExpenseLineDetail.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Transaction.Types.JournalEntryLineDetailProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Transaction.Types.JournalEntryLineDetail.Provider");
            // LineProvider maps to Transaction.Types.Line.Provider. The line-detail types around
            // it keep their full names in the value.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Transaction.Types.LineProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Transaction.Types.Line.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Transaction.Types.LinkedTransactionProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Transaction.Types.LinkedTransaction.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Transaction.Types.MarkupInfoProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Transaction.Types.MarkupInfo.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Transaction.Types.PaymentLineDetailProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Transaction.Types.PaymentLineDetail.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Transaction.Types.PurchaseOrderItemLineDetailProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Transaction.Types.PurchaseOrderItemLineDetail.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Transaction.Types.SalesItemLineDetailProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Transaction.Types.SalesItemLineDetail.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Transaction.Types.SalesOrderItemLineDetailProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Transaction.Types.SalesOrderItemLineDetail.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Transaction.Types.SubTotalLineDetailProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Transaction.Types.SubTotalLineDetail.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Transaction.Types.TaxLineDetailProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Transaction.Types.TaxLineDetail.Provider");
            // The TDS acronym stays in capitals on both sides, giving
            // Transaction.Types.TDSLineDetail.Provider.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Transaction.Types.TDSLineDetailProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Transaction.Types.TDSLineDetail.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Transaction.Types.TransactionDeliveryInfoProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Transaction.Types.TransactionDeliveryInfo.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Transaction.Types.TransactionTaxDetailProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Transaction.Types.TransactionTaxDetail.Provider");
            // Transfer maps Create, Delete, Get and Update plus its type.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Transfer.Functions.Create.CreateTransferProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Transfer.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Transfer.Functions.Delete.DeleteTransferProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Transfer.Functions.Delete.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Transfer.Functions.Get.GetTransfersProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Transfer.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Transfer.Functions.Update.UpdateTransferProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Transfer.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Transfer.Types.TransferProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Transfer.Types.Transfer.Provider");
            // Vendor maps Create, Get and Update plus its type.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Vendor.Functions.Create.CreateVendorProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Vendor.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Vendor.Functions.Get.GetVendorsProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Vendor.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Vendor.Functions.Update.UpdateVendorProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Vendor.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.Vendor.Types.VendorProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.Vendor.Types.Vendor.Provider");
            // VendorCredit maps four functions plus its type. The compound entity name stays as a
            // single segment.
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.VendorCredit.Functions.Create.CreateVendorCreditProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.VendorCredit.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.VendorCredit.Functions.Delete.DeleteVendorCreditProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.VendorCredit.Functions.Delete.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.VendorCredit.Functions.Get.GetVendorCreditsProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.VendorCredit.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.VendorCredit.Functions.Update.UpdateVendorCreditProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.VendorCredit.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.QuickBooks.Entities.VendorCredit.Types.VendorCreditProvider", "Lanmeno.Beltaro.Plugins.QuickBooks.Entities.VendorCredit.Types.VendorCredit.Provider");
            // The RabbitMQ reader, writer and service keys repeat the class name and collapse to
            // .Provider under Plugins.RabbitMQ. The MQ casing is unchanged.
            components.Add("Lanmeno.Beltaro.Components.RabbitMQ.RabbitMQReader.RabbitMQReader", "Lanmeno.Beltaro.Plugins.RabbitMQ.RabbitMQReader.Provider");
            components.Add("Lanmeno.Beltaro.Components.RabbitMQ.RabbitMQWriter.RabbitMQWriter", "Lanmeno.Beltaro.Plugins.RabbitMQ.RabbitMQWriter.Provider");
            components.Add("Lanmeno.Beltaro.Components.RabbitMQ.RabbitMQService.RabbitMQService", "Lanmeno.Beltaro.Plugins.RabbitMQ.RabbitMQService.Provider");
            // The REST call component is renamed on the plugin side.
            // CallRESTWebService.CallRESTWebService becomes Rest.CallRESTEndpoint.Provider, so
            // both the area casing and the operation name change.
            components.Add("Lanmeno.Beltaro.Components.REST.CallRESTWebService.CallRESTWebService", "Lanmeno.Beltaro.Plugins.Rest.CallRESTEndpoint.Provider");
            // The OpenAPI key sits under an extra RESTWebService segment that the value drops,
            // leaving Plugins.Rest.OpenAPIWebService.Provider.
            components.Add("Lanmeno.Beltaro.Components.REST.RESTWebService.OpenAPIWebService", "Lanmeno.Beltaro.Plugins.Rest.OpenAPIWebService.Provider");
            // WebServiceWithDefinitionEditor keeps its name, collapses the repeated segment and
            // re-cases REST to Rest.
            components.Add("Lanmeno.Beltaro.Components.REST.WebServiceWithDefinitionEditor.WebServiceWithDefinitionEditor", "Lanmeno.Beltaro.Plugins.Rest.WebServiceWithDefinitionEditor.Provider");
            // The Standard keys sit directly under Components.Standard with no class segment.
            // AddToList becomes Plugins.Standard.AddToList.Provider, and ClearList follows the
            // same way.
            components.Add("Lanmeno.Beltaro.Components.Standard.AddToList", "Lanmeno.Beltaro.Plugins.Standard.AddToList.Provider");
            components.Add("Lanmeno.Beltaro.Components.Standard.ClearList", "Lanmeno.Beltaro.Plugins.Standard.ClearList.Provider");
            // The loop and branch components DoWhile, ForEach and IfElse map one-to-one by name
            // with .Provider appended.
            components.Add("Lanmeno.Beltaro.Components.Standard.DoWhile", "Lanmeno.Beltaro.Plugins.Standard.DoWhile.Provider");
            components.Add("Lanmeno.Beltaro.Components.Standard.ForEach", "Lanmeno.Beltaro.Plugins.Standard.ForEach.Provider");
            components.Add("Lanmeno.Beltaro.Components.Standard.IfElse", "Lanmeno.Beltaro.Plugins.Standard.IfElse.Provider");
            // RunProcess and SetValue map the same way as the other Standard entries.
            components.Add("Lanmeno.Beltaro.Components.Standard.RunProcess", "Lanmeno.Beltaro.Plugins.Standard.RunProcess.Provider");
            components.Add("Lanmeno.Beltaro.Components.Standard.SetValue", "Lanmeno.Beltaro.Plugins.Standard.SetValue.Provider");
            // ThrowException and TryCatch follow the same rule, giving
            // Plugins.Standard.ThrowException.Provider and Plugins.Standard.TryCatch.Provider.
            components.Add("Lanmeno.Beltaro.Components.Standard.ThrowException", "Lanmeno.Beltaro.Plugins.Standard.ThrowException.Provider");
            components.Add("Lanmeno.Beltaro.Components.Standard.TryCatch", "Lanmeno.Beltaro.Plugins.Standard.TryCatch.Provider");
            // The Standard type keys end in a Type suffix, which the value drops. BooleanType
            // becomes Standard.Types.Boolean.Provider, and ByteType becomes Types.Byte.Provider.
            components.Add("Lanmeno.Beltaro.Components.Standard.Types.BooleanType", "Lanmeno.Beltaro.Plugins.Standard.Types.Boolean.Provider");
            components.Add("Lanmeno.Beltaro.Components.Standard.Types.ByteType", "Lanmeno.Beltaro.Plugins.Standard.Types.Byte.Provider");
            // CustomType maps to Types.Custom.Provider. DateTime, Decimal, Double and Integer
            // follow the same suffix trimming.
            components.Add("Lanmeno.Beltaro.Components.Standard.Types.CustomType", "Lanmeno.Beltaro.Plugins.Standard.Types.Custom.Provider");
            components.Add("Lanmeno.Beltaro.Components.Standard.Types.DateTimeType", "Lanmeno.Beltaro.Plugins.Standard.Types.DateTime.Provider");
            components.Add("Lanmeno.Beltaro.Components.Standard.Types.DecimalType", "Lanmeno.Beltaro.Plugins.Standard.Types.Decimal.Provider");
            components.Add("Lanmeno.Beltaro.Components.Standard.Types.DoubleType", "Lanmeno.Beltaro.Plugins.Standard.Types.Double.Provider");
            components.Add("Lanmeno.Beltaro.Components.Standard.Types.IntegerType", "Lanmeno.Beltaro.Plugins.Standard.Types.Integer.Provider");
            // ListType and StringType are trimmed the same way, giving Types.List.Provider and
            // Types.String.Provider.
            components.Add("Lanmeno.Beltaro.Components.Standard.Types.ListType", "Lanmeno.Beltaro.Plugins.Standard.Types.List.Provider");
            components.Add("Lanmeno.Beltaro.Components.Standard.Types.StringType", "Lanmeno.Beltaro.Plugins.Standard.Types.String.Provider");
            // RazorTemplateTransform collapses its repeated name under Plugins.Text.
            components.Add("Lanmeno.Beltaro.Components.Text.RazorTemplateTransform.RazorTemplateTransform", "Lanmeno.Beltaro.Plugins.Text.RazorTemplateTransform.Provider");
            // RegularExpression has no class segment and only gains .Provider.
            components.Add("Lanmeno.Beltaro.Components.Text.RegularExpression", "Lanmeno.Beltaro.Plugins.Text.RegularExpression.Provider");
            // StringBuilder repeats its name and collapses to Text.StringBuilder.Provider.
            components.Add("Lanmeno.Beltaro.Components.Text.StringBuilder.StringBuilder", "Lanmeno.Beltaro.Plugins.Text.StringBuilder.Provider");
            // The Assert component is keyed as AssertFunction.Assert, but the value uses Assert
            // alone: Plugins.Utilities.Assert.Provider.
            components.Add("Lanmeno.Beltaro.Components.Utilities.AssertFunction.Assert", "Lanmeno.Beltaro.Plugins.Utilities.Assert.Provider");
            // CommandLine has no class segment and only gains .Provider.
            components.Add("Lanmeno.Beltaro.Components.Utilities.CommandLine", "Lanmeno.Beltaro.Plugins.Utilities.CommandLine.Provider");
            // CronService.Cron maps to Utilities.Cron.Provider. The CronService segment is
            // replaced by the class name.
            components.Add("Lanmeno.Beltaro.Components.Utilities.CronService.Cron", "Lanmeno.Beltaro.Plugins.Utilities.Cron.Provider");
            // Sleep and Timer map by adding .Provider under Plugins.Utilities.
            components.Add("Lanmeno.Beltaro.Components.Utilities.Sleep", "Lanmeno.Beltaro.Plugins.Utilities.Sleep.Provider");
            components.Add("Lanmeno.Beltaro.Components.Utilities.Timer", "Lanmeno.Beltaro.Plugins.Utilities.Timer.Provider");
            // The Xero function keys already end in .Provider, so each value is the key with
            // Components replaced by Plugins. Xero.Entities.Account.Functions.Create.Provider maps
            // to the same path under Plugins.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Account.Functions.Create.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Account.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Account.Functions.Delete.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Account.Functions.Delete.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Account.Functions.Get.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Account.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Account.Functions.Update.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Account.Functions.Update.Provider");
            // The Xero type keys end in the entity name plus Provider with no dot, and the value
            // keeps that form. QuickBooks types, by contrast, split the name into a separate
            // segment.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Account.Types.AccountProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Account.Types.AccountProvider");
            // Attachment maps Create, Get and Update plus its type, all by prefix swap.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Attachment.Functions.Create.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Attachment.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Attachment.Functions.Get.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Attachment.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Attachment.Functions.Update.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Attachment.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Attachment.Types.AttachmentProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Attachment.Types.AttachmentProvider");
            // BankTransaction maps Create, Get and Update plus its type.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.BankTransaction.Functions.Create.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.BankTransaction.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.BankTransaction.Functions.Get.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.BankTransaction.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.BankTransaction.Functions.Update.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.BankTransaction.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.BankTransaction.Types.BankTransactionProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.BankTransaction.Types.BankTransactionProvider");
            // BankTransfer maps Create and Get and two types, BankTransferAccountData and
            // BankTransfer.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.BankTransfer.Functions.Create.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.BankTransfer.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.BankTransfer.Functions.Get.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.BankTransfer.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.BankTransfer.Types.BankTransferAccountDataProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.BankTransfer.Types.BankTransferAccountDataProvider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.BankTransfer.Types.BankTransferProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.BankTransfer.Types.BankTransferProvider");
            // BrandingTheme maps Get and its type.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.BrandingTheme.Functions.Get.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.BrandingTheme.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.BrandingTheme.Types.BrandingThemeProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.BrandingTheme.Types.BrandingThemeProvider");
            // CallXeroApi repeats its name and collapses to CallXeroApi.Provider. It is the one
            // Xero function key here that does not already end in Provider.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Common.Functions.CallXeroApi.CallXeroApi", "Lanmeno.Beltaro.Plugins.Xero.Entities.Common.Functions.CallXeroApi.Provider");
            // The common Xero types (address, allocation, line item, payment terms and phone) map
            // with identical names under Plugins.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Common.Types.AddressProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Common.Types.AddressProvider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Common.Types.AllocationProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Common.Types.AllocationProvider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Common.Types.LineItemProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Common.Types.LineItemProvider");
            // PaymentTermProvider and PaymentTermsProvider are separate keys that differ by one
            // letter, and each maps to its own provider.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Common.Types.PaymentTermProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Common.Types.PaymentTermProvider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Common.Types.PaymentTermsProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Common.Types.PaymentTermsProvider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Common.Types.PhoneProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Common.Types.PhoneProvider");
            // This Common key maps into the TrackingCategory namespace rather than Common. It
            // resolves to the same provider name as the TrackingCategory type entry further down.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Common.Types.TrackingCategoryProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.TrackingCategory.Types.TrackingCategoryProvider");
            // Contact maps Create, Get and Update.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Contact.Functions.Create.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Contact.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Contact.Functions.Get.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Contact.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Contact.Functions.Update.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Contact.Functions.Update.Provider");
            // The Contact types include both Balance and Balances. These are separate keys that
            // map to separate providers.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Contact.Types.BalanceProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Contact.Types.BalanceProvider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Contact.Types.BalancesProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Contact.Types.BalancesProvider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Contact.Types.BatchPaymentsProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Contact.Types.BatchPaymentsProvider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Contact.Types.ContactPersonProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Contact.Types.ContactPersonProvider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Contact.Types.ContactProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Contact.Types.ContactProvider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Contact.Types.ContactTrackingCategoryProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Contact.Types.ContactTrackingCategoryProvider");
            // ContactGroup maps Create, Get and Update plus its type.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.ContactGroup.Functions.Create.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.ContactGroup.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.ContactGroup.Functions.Get.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.ContactGroup.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.ContactGroup.Functions.Update.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.ContactGroup.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.ContactGroup.Types.ContactGroupProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.ContactGroup.Types.ContactGroupProvider");
            // ContactGroupContact maps Create and Delete plus its type.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.ContactGroupContact.Functions.Create.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.ContactGroupContact.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.ContactGroupContact.Functions.Delete.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.ContactGroupContact.Functions.Delete.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.ContactGroupContact.Types.ContactGroupContactProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.ContactGroupContact.Types.ContactGroupContactProvider");
            // CreditNote splits retrieval into GetList and GetSingle, each with its own provider.
            // Invoice does the same.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.CreditNote.Functions.Create.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.CreditNote.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.CreditNote.Functions.GetList.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.CreditNote.Functions.GetList.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.CreditNote.Functions.GetSingle.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.CreditNote.Functions.GetSingle.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.CreditNote.Functions.Update.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.CreditNote.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.CreditNote.Types.CreditNoteProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.CreditNote.Types.CreditNoteProvider");
            // CreditNoteAllocation maps a Create function and its type.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.CreditNoteAllocation.Functions.Create.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.CreditNoteAllocation.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.CreditNoteAllocation.Types.CreditNoteAllocationProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.CreditNoteAllocation.Types.CreditNoteAllocationProvider");
            // Currency maps Get and its type.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Currency.Functions.Get.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Currency.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Currency.Types.CurrencyProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Currency.Types.CurrencyProvider");
            // The Xero Employee entries map Create, Get and Update and two types, Employee and
            // ExternalLink.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Employee.Functions.Create.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Employee.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Employee.Functions.Get.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Employee.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Employee.Functions.Update.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Employee.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Employee.Types.EmployeeProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Employee.Types.EmployeeProvider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Employee.Types.ExternalLinkProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Employee.Types.ExternalLinkProvider");
            // ExpenseClaim maps Create, Get and Update plus its type.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.ExpenseClaim.Functions.Create.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.ExpenseClaim.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.ExpenseClaim.Functions.Get.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.ExpenseClaim.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.ExpenseClaim.Functions.Update.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.ExpenseClaim.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.ExpenseClaim.Types.ExpenseClaimProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.ExpenseClaim.Types.ExpenseClaimProvider");
            // Invoice uses GetList and GetSingle, like CreditNote.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Invoice.Functions.Create.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Invoice.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Invoice.Functions.GetList.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Invoice.Functions.GetList.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Invoice.Functions.GetSingle.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Invoice.Functions.GetSingle.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Invoice.Functions.Update.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Invoice.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Invoice.Types.InvoiceProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Invoice.Types.InvoiceProvider");
            // Item maps four functions, including Delete.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Item.Functions.Create.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Item.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Item.Functions.Delete.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Item.Functions.Delete.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Item.Functions.Get.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Item.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Item.Functions.Update.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Item.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Item.Types.ItemProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Item.Types.ItemProvider");
            // PurchaseDetails and SalesDetails are Item types, each mapped by prefix swap.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Item.Types.PurchaseDetailsProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Item.Types.PurchaseDetailsProvider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Item.Types.SalesDetailsProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Item.Types.SalesDetailsProvider");
            // Journal maps a Get function and two types, Journal and JournalLine.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Journal.Functions.Get.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Journal.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Journal.Types.JournalLineProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Journal.Types.JournalLineProvider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Journal.Types.JournalProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Journal.Types.JournalProvider");
            // The Xero LinkedTransaction entries map four functions. QuickBooks has a type of the
            // same name under Transaction.Types, and the platform segment keeps the two apart.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.LinkedTransaction.Functions.Create.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.LinkedTransaction.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.LinkedTransaction.Functions.Delete.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.LinkedTransaction.Functions.Delete.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.LinkedTransaction.Functions.Get.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.LinkedTransaction.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.LinkedTransaction.Functions.Update.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.LinkedTransaction.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.LinkedTransaction.Types.LinkedTransactionProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.LinkedTransaction.Types.LinkedTransactionProvider");
            // ManualJournal maps Create, Get and Update and two types.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.ManualJournal.Functions.Create.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.ManualJournal.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.ManualJournal.Functions.Get.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.ManualJournal.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.ManualJournal.Functions.Update.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.ManualJournal.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.ManualJournal.Types.ManualJournalLineProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.ManualJournal.Types.ManualJournalLineProvider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.ManualJournal.Types.ManualJournalProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.ManualJournal.Types.ManualJournalProvider");
            // Organisation maps Get and its type, with the same spelling in key and value.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Organisation.Functions.Get.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Organisation.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Organisation.Types.OrganisationProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Organisation.Types.OrganisationProvider");
            // Overpayment maps Get and its type. Allocations are a separate entity with their own
            // entries.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Overpayment.Functions.Get.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Overpayment.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Overpayment.Types.OverpaymentProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Overpayment.Types.OverpaymentProvider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.OverpaymentAllocation.Functions.Create.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.OverpaymentAllocation.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.OverpaymentAllocation.Types.OverpaymentAllocationProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.OverpaymentAllocation.Types.OverpaymentAllocationProvider");
            // Payment maps Create, Get and Update plus its type.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Payment.Functions.Create.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Payment.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Payment.Functions.Get.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Payment.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Payment.Functions.Update.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Payment.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Payment.Types.PaymentProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Payment.Types.PaymentProvider");
            // Prepayment mirrors Overpayment: a Get function and its type, with a separate
            // allocation entity after it.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Prepayment.Functions.Get.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Prepayment.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Prepayment.Types.PrepaymentProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Prepayment.Types.PrepaymentProvider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.PrepaymentAllocation.Functions.Create.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.PrepaymentAllocation.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.PrepaymentAllocation.Types.PrepaymentAllocationProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.PrepaymentAllocation.Types.PrepaymentAllocationProvider");
            // PurchaseOrder maps Create, Get and Update plus its type.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.PurchaseOrder.Functions.Create.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.PurchaseOrder.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.PurchaseOrder.Functions.Get.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.PurchaseOrder.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.PurchaseOrder.Functions.Update.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.PurchaseOrder.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.PurchaseOrder.Types.PurchaseOrderProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.PurchaseOrder.Types.PurchaseOrderProvider");
            // Quote maps Create, Get and Update plus its type.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Quote.Functions.Create.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Quote.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Quote.Functions.Get.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Quote.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Quote.Functions.Update.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Quote.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Quote.Types.QuoteProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Quote.Types.QuoteProvider");
            // Receipt maps Create, Get and Update plus its type.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Receipt.Functions.Create.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Receipt.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Receipt.Functions.Get.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Receipt.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Receipt.Functions.Update.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Receipt.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.Receipt.Types.ReceiptProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.Receipt.Types.ReceiptProvider");
            // RepeatingInvoice maps Get and two types, RepeatingInvoice and Schedule.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.RepeatingInvoice.Functions.Get.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.RepeatingInvoice.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.RepeatingInvoice.Types.RepeatingInvoiceProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.RepeatingInvoice.Types.RepeatingInvoiceProvider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.RepeatingInvoice.Types.ScheduleProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.RepeatingInvoice.Types.ScheduleProvider");
            // TaxRate maps Create, Get and Update and two types, TaxComponent and TaxRate.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.TaxRate.Functions.Create.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.TaxRate.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.TaxRate.Functions.Get.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.TaxRate.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.TaxRate.Functions.Update.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.TaxRate.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.TaxRate.Types.TaxComponentProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.TaxRate.Types.TaxComponentProvider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.TaxRate.Types.TaxRateProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.TaxRate.Types.TaxRateProvider");
            // TrackingCategory maps Create, Delete, Get and Update.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.TrackingCategory.Functions.Create.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.TrackingCategory.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.TrackingCategory.Functions.Delete.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.TrackingCategory.Functions.Delete.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.TrackingCategory.Functions.Get.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.TrackingCategory.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.TrackingCategory.Functions.Update.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.TrackingCategory.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.TrackingCategory.Types.TrackingCategoryProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.TrackingCategory.Types.TrackingCategoryProvider");
            // TrackingOption maps Create, Delete and Update plus its type.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.TrackingOption.Functions.Create.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.TrackingOption.Functions.Create.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.TrackingOption.Functions.Delete.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.TrackingOption.Functions.Delete.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.TrackingOption.Functions.Update.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.TrackingOption.Functions.Update.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.TrackingOption.Types.TrackingOptionProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.TrackingOption.Types.TrackingOptionProvider");
            // User maps Get and its type.
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.User.Functions.Get.Provider", "Lanmeno.Beltaro.Plugins.Xero.Entities.User.Functions.Get.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xero.Entities.User.Types.UserProvider", "Lanmeno.Beltaro.Plugins.Xero.Entities.User.Types.UserProvider");
            // The Xml peek, poke, reader and writer keys repeat their class names and collapse to
            // Plugins.Xml.Name.Provider.
            components.Add("Lanmeno.Beltaro.Components.Xml.XmlPeek.XmlPeek", "Lanmeno.Beltaro.Plugins.Xml.XmlPeek.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xml.XmlPoke.XmlPoke", "Lanmeno.Beltaro.Plugins.Xml.XmlPoke.Provider");
            components.Add("Lanmeno.Beltaro.Components.Xml.XmlReader.XmlReader", "Lanmeno.Beltaro.Plugins.Xml.XmlReader.Provider");
            // XmlWriter is the last pair added. The method returns after this call without further
            // changes to components.
            components.Add("Lanmeno.Beltaro.Components.Xml.XmlWriter.XmlWriter", "Lanmeno.Beltaro.Plugins.Xml.XmlWriter.Provider");
        }
    }
}
