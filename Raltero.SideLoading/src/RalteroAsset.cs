/*
 * A content dependency read from an asset XML element; this type adds only the XML mapping to its
 * base type.
 */
namespace Raltero.SideLoading
{
    using System;
    using Raltero.Utils.Xml;

    public class RalteroAsset : ContentDependency
    {
        public RalteroAsset(string name, string description, string fileType, bool required, string contentPath,
            string targetPath, string md5Hash, ulong size, Version activeVersion, Version minimumVersion,
            DateTime startDate, DateTime endDate)
            : base(name, description, fileType, required, contentPath, targetPath, md5Hash, size, activeVersion, minimumVersion, startDate, endDate)
        {
        }

        public static object FromXml(XmlNode assetNode)
        {
            // Several attribute names differ from the parameter names: type becomes fileType, url
            // becomes contentPath, targetName becomes targetPath and minVersion becomes
            // minimumVersion. Absent attributes fall back to the defaults passed here: required is
            // true, size is 0, versions are null, and the dates span DateTime.MinValue to
            // DateTime.MaxValue.
            return new RalteroAsset(
                assetNode.GetAttributeAsString("name"),
                assetNode.GetAttributeAsString("description"),
                assetNode.GetAttributeAsString("type"),
                assetNode.GetAttributeAsBool("required", true),
                assetNode.GetAttributeAsString("url"),
                assetNode.GetAttributeAsString("targetName"),
                assetNode.GetAttributeAsString("md5Hash"),
                assetNode.GetAttributeAsUInt64("fileSize", 0),
                assetNode.GetAttributeAsVersion("activeVersion", null),
                assetNode.GetAttributeAsVersion("minVersion", null),
                assetNode.GetAttributeAsDateTime("startDate", DateTime.MinValue),
                assetNode.GetAttributeAsDateTime("endDate", DateTime.MaxValue));
        }
    }
}
