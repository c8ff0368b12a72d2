/*
 * Reads sync settings from an XML file beside the executable and provisions a Sync Framework scope
 * on the client database. The first data element supplies the scope name, a global table name,
 * server and client connection details and direction values. The client connection is used both to
 * read the table's schema and to apply the scope. Any existing scope with the same name is removed
 * first, so provisioning starts from the current description.
 */
using System.Reflection;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Data.SqlClient;
using Microsoft.Synchronization;
using Microsoft.Synchronization.Data;
using Microsoft.Synchronization.Data.SqlServer;

namespace ProvisionClient {
    class Program{
        static void Main(string[] args){
            // The settings file is found relative to the assembly's folder, not the working
            // directory, so launching from elsewhere still finds it.
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string Location =path + "\\data.xml";   
            
             XDocument data = XDocument.Load(Location);
            var d = from lv1 in data.Descendants("data")
                    select new { Header = lv1 };
            
            // Every lookup uses the first data element. If none exists or a child element is
            // missing, FirstOrDefault or Element yields null and the .Value access throws.
            string ScopeDescription = d.FirstOrDefault().Header.Element("scopedescription").Value;
            string globalname = d.FirstOrDefault().Header.Element("globalname").Value;

            XElement server = d.FirstOrDefault().Header.Element("server");
            string serversource = server.Element("source").Value;
            string serverdatabase = server.Element("database").Value;
            string serveruser = server.Element("user").Value;
            string serverpassword = server.Element("password").Value;
            string servertable = server.Element("table").Value;

            XElement node = d.FirstOrDefault().Header.Element("client");
            string nodesource = node.Element("source").Value;
            string nodedatabase = node.Element("database").Value;
            string nodeuser = node.Element("user").Value;
            string nodepassword = node.Element("password").Value;
            string nodetable = node.Element("table").Value;

            XElement sdirection= d.FirstOrDefault().Header.Element("direction");
            string upload = sdirection.Element("upload").Value;
            string download = sdirection.Element("download").Value;
            string uploaddownload = sdirection.Element("uploaddownload").Value;
            string downloadupload = sdirection.Element("downloadupload").Value;

            // Fills a SQL Server login connection string; for example source "srv" and database
            // "db" give Data Source=srv;initial catalog=db.
            string nodestr = @"Data Source={0};initial catalog={1};integrated security=false;persist security info=True;User ID={2};Password={3}";
             string nodeconstr = string.Format(nodestr , new object[] {nodesource, nodedatabase, nodeuser , nodepassword });

             string constr = @"Data Source={0};initial catalog={1};integrated security=false;persist security info=True;User ID={2};Password={3}";
             string serverconstr = string.Format(constr, new object[] {serversource , serverdatabase, serveruser , serverpassword });

             SqlConnection nodeconnection = new SqlConnection(nodeconstr);
             SqlConnection serverconnection = new SqlConnection(serverconstr);

             DbSyncScopeDescription scopeDesc = new DbSyncScopeDescription(ScopeDescription);

             // Column and key definitions are read from the client table, so that table must
             // already exist in the client database.
             DbSyncTableDescription tableDescription = SqlSyncDescriptionBuilder.GetDescriptionForTable(nodetable,nodeconnection);
             // The scope uses GlobalName for this table in place of its local name.
             tableDescription.GlobalName = globalname;
             scopeDesc.Tables.Add(tableDescription);

             SqlSyncScopeProvisioning Provision = new SqlSyncScopeProvisioning(nodeconnection, scopeDesc);

             // Removing any existing scope of this name first means Apply creates the scope from
             // the current description.
             if (Provision.ScopeExists(ScopeDescription))
             {
                 SqlSyncScopeDeprovisioning DeProvision = new SqlSyncScopeDeprovisioning(nodeconnection);
                 DeProvision.DeprovisionScope(ScopeDescription);
             }
             Provision.Apply();
        }
    }
}
