/*
 * Serves as the abstract base for upload location providers. It keeps the configuration given at
 * construction and exposes it read-only, and subclasses choose an IUploadLocation for each
 * uploaded file. A static helper turns a "TypeName, AssemblyName" string into a Type by
 * reflection.
 */
using System;
using System.Web;
using MimeVex.Common.Configuration;

namespace MimeVex.Common
{
    public abstract class UploadLocationProviderBase : IUploadLocationProvider 
    {
        private UploadLocationProviderConfiguration _configuration;
//========================================================================
        public abstract IUploadLocation GetLocation(UploadedFile file);
//========================================================================
        public UploadLocationProviderBase(UploadLocationProviderConfiguration configuration) 
        {
            _configuration = configuration;
        }
//========================================================================
        internal static Type GetTypeFromReference(string typeReference) 
        {
            Type type = null;
            if (typeReference!=null && typeReference.Length!=0) {
                string[] args = typeReference.Split(',');
                // Only the first two comma parts are used, so "A.B, C" loads assembly "C" and
                // looks up type "A.B".
                System.Reflection.Assembly assembly = System.Reflection.Assembly.Load(args[1].Trim());
                type = assembly.GetType(args[0].Trim());
            }
            // Null for a null or empty reference.
            return type;
        }
//========================================================================
        public UploadLocationProviderConfiguration Configuration {
            get { return _configuration; }
        }
//========================================================================
    }
}
