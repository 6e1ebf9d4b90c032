using System;
using System.Reflection;

namespace Subassembly
{
    class RStO12_Tafel_5_V2020_1
    {
        // Member fields
        private static object _subassemblyProxy;
        private static MethodInfo _DrawMethod;
        private static MethodInfo _GetLogicalNamesMethod;
        private static MethodInfo _GetInputParametersMethod;
        private static MethodInfo _GetOutputParametersMethod;

        /// <summary>
        /// Runs once per process; any exception from file access, compilation or loading escapes
        /// here and surfaces as TypeInitializationException on first use of the class.
        /// </summary>
        static RStO12_Tafel_5_V2020_1()
        {
            _subassemblyProxy = null;
            _DrawMethod = null;
            _GetLogicalNamesMethod = null;
            _GetInputParametersMethod = null;
            _GetOutputParametersMethod = null;

            // The library lives beside this assembly, while the template is read from the host
            // executable's folder.
            String strCallingDllFolder = System.IO.Path.GetDirectoryName( System.Reflection.Assembly.GetExecutingAssembly().Location );
            String strProxyDllFile = System.IO.Path.Combine( strCallingDllFolder , @"a5e0a8465d45403e81559c895ec826a2_Proxy.dll");

            // Determine whether proxy Dll needs to be re-generated
            String strProxyCodesTemplateFolder =  System.IO.Path.GetDirectoryName( System.Windows.Forms.Application.ExecutablePath );
            String strTemplateFile = System.IO.Path.Combine( strProxyCodesTemplateFolder , @"ProxyDllTemplate.tpl" );

            bool bRegenerateProxyAssembly = false;
            // A missing library forces a rebuild even if the template is also missing; ReadAllText
            // below then throws.
            if ( !System.IO.File.Exists( strProxyDllFile ))
            {
                bRegenerateProxyAssembly = true;
            }
            else if ( System.IO.File.Exists( strTemplateFile ))
            {
                System.DateTime tsDllFile = System.IO.File.GetLastWriteTime( strProxyDllFile );
                System.DateTime tsTplFile = System.IO.File.GetLastWriteTime( strTemplateFile );
                // The library is rebuilt only when its write time is strictly older than the
                // template's; equal times keep the existing file.
                if ( tsDllFile < tsTplFile )  // regenerate proxy Dll if template is newer
                {
                    bRegenerateProxyAssembly = true;
                }
            }
            else
            {
                // template file does not exist, so the existing proxy Dll is loaded as it is
            }

           // generate proxy Dll
           if (bRegenerateProxyAssembly)
            {
                String strTplContents = System.IO.File.ReadAllText(strTemplateFile );
                // replace variables in template 
                String strProxyCodes = strTplContents.Replace( "%SubassemblyClassName_Proxy%", "RStO12_Tafel_5_V2020_1" );
                strProxyCodes = strProxyCodes.Replace( "%XamlFileName_Proxy%" , "a5e0a8465d45403e81559c895ec826a2" );
                strProxyCodes = strProxyCodes.Replace( "%Version_Proxy%" , "13.0.1361.0" );
                String strWindowsformsDll = "System.Windows.Forms.dll";
                String strMicrosoftCsharpDll = "Microsoft.CSharp.dll";
                String strSystemDll = "System.dll";
                String[] strAssembliesReferenced = new string[] { strWindowsformsDll, strMicrosoftCsharpDll, strSystemDll }; // array

                // delete the existing proxy dll file if it already exits
                if ( System.IO.File.Exists( strProxyDllFile )) 
                {
                    // The old library is deleted before compiling, so a failed compile leaves no
                    // library and the next process start tries again.
                    System.IO.File.Delete(strProxyDllFile);
                }

                // comile 
                CompileCodes( strProxyCodes, strAssembliesReferenced, strProxyDllFile);
            }

            // initialize member fields
            InitializeMethods( strProxyDllFile);
        }

        /// <summary>
        /// Rethrows every load and lookup failure with the failure itself as its inner exception.
        /// </summary>
        private static void InitializeMethods(String dllFile)
        {
            try
            {
                Assembly proxyAssembly = Assembly.LoadFrom(dllFile);
                // Passing true makes GetType throw if the name is missing; the catch below then
                // reports it.
                Type proxyType = proxyAssembly.GetType( "Autodesk.SubassemblyComposer.CivilRuntime.RStO12_Tafel_5_V2020_1" , true );
                _DrawMethod = proxyType.GetMethod("Draw");
                _GetLogicalNamesMethod = proxyType.GetMethod("GetLogicalNames");
                _GetInputParametersMethod = proxyType.GetMethod("GetInputParameters");
                _GetOutputParametersMethod = proxyType.GetMethod("GetOutputParameters");

                // The instance is created only after all four lookups, so any failure before this
                // leaves _subassemblyProxy null.
                _subassemblyProxy = Activator.CreateInstance( proxyType );
            }
            catch ( Exception ex )
            {
                throw new ApplicationException( "Failed to load proxy assembly!", ex );
           }
        }

        private static void CompileCodes(String sourceCodes, String[] assembliesReferenced, String outputDLLPath)
        {
            // Referenced assemblies are resolved by file name only; the template may use nothing
            // outside these three.
            System.CodeDom.Compiler.CompilerParameters compilerParameters = new System.CodeDom.Compiler.CompilerParameters(assembliesReferenced, outputDLLPath , true); // true means includeDebugInformation
            compilerParameters.GenerateExecutable = false;

            using( Microsoft.CSharp.CSharpCodeProvider cSharpCodeProvider  = new Microsoft.CSharp.CSharpCodeProvider())
            {
                // comile 
                System.CodeDom.Compiler.CompilerResults compilerResults = cSharpCodeProvider.CompileAssemblyFromSource( compilerParameters, sourceCodes );
                // error handle
                if ( compilerResults.Errors.HasErrors)
                {
                    // Only errors abort; warnings alone still produce the library.
                    throw new ApplicationException( "Failed to compile assembly from source!" + Environment.NewLine + String.Join( Environment.NewLine, System.Linq.Enumerable.Cast<System.CodeDom.Compiler.CompilerError>( compilerResults.Errors )));
                }
            }
        }

        public void Draw()
        {
            // If the proxy type has no Draw member, _DrawMethod is null and this call throws
            // NullReferenceException, not a reflection error.
            _DrawMethod.Invoke( _subassemblyProxy, null );
        }

        public void GetLogicalNames()
        {
            _GetLogicalNamesMethod.Invoke( _subassemblyProxy, null );
        }

        public void GetOutputParameters()
        {
            _GetOutputParametersMethod.Invoke( _subassemblyProxy, null );
        }

        public void GetInputParameters()
        {
            _GetInputParametersMethod.Invoke( _subassemblyProxy, null );
        }

    }
}
