namespace Symeza.Sync.LocalResources
{
    /// <summary>
    ///   Uma classe de recurso fortemente tipada para pesquisar cadeias de caracteres localizadas, etc.
    /// </summary>
    // Essa classe foi gerada automaticamente pela classe StronglyTypedResourceBuilder
    // através de uma ferramenta como ResGen ou Visual Studio.
    // Para adicionar ou remover um associado, edite o arquivo .ResX e execute ResGen novamente com a
    // opção /str ou recrie o projeto do VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class MessageResources
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal MessageResources()
        {
        }

        /// <summary>
        ///   Retorna a instância de ResourceManager armazenada em cache usada por essa classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Symeza.Sync.LocalResources.MessageResources", typeof(MessageResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Substitui a propriedade CurrentUICulture do thread atual para todas as
        ///   pesquisas de recursos que usam essa classe de recurso fortemente tipada.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Cancelado pelo usuário
        ///.
        /// </summary>
        internal static string CancelByUser
        {
            get
            {
                return ResourceManager.GetString("CancelByUser", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a /Conflito.
        /// </summary>
        internal static string CONFLICT
        {
            get
            {
                return ResourceManager.GetString("CONFLICT", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a O arquivo foi renomeado nas duas origens.
        /// </summary>
        internal static string ConflictFileBothRename
        {
            get
            {
                return ResourceManager.GetString("ConflictFileBothRename", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a A pasta foi renomeada nas duas origens.
        /// </summary>
        internal static string ConflictFolderBothRename
        {
            get
            {
                return ResourceManager.GetString("ConflictFolderBothRename", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a O número de arquivos é diferente na verificação de conflitos.
        /// </summary>
        internal static string DifferentCountOfFiles
        {
            get
            {
                return ResourceManager.GetString("DifferentCountOfFiles", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a O arquivo foi alterado nas duas origens.
        /// </summary>
        internal static string DifferentFiles
        {
            get
            {
                return ResourceManager.GetString("DifferentFiles", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Fim da sincronização.
        /// </summary>
        internal static string EndSynchronization
        {
            get
            {
                return ResourceManager.GetString("EndSynchronization", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Fim.
        /// </summary>
        internal static string EndSynchronizationFile
        {
            get
            {
                return ResourceManager.GetString("EndSynchronizationFile", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a A sincronização foi finalizada com erro.
        /// </summary>
        internal static string HasSynchronizationError
        {
            get
            {
                return ResourceManager.GetString("HasSynchronizationError", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a A pasta ou arquivo foi alterado em ambos os lados.
        /// </summary>
        internal static string ItemChangedOnBothSide
        {
            get
            {
                return ResourceManager.GetString("ItemChangedOnBothSide", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - alterar.
        /// </summary>
        internal static string LOCALChangeFile
        {
            get
            {
                return ResourceManager.GetString("LOCALChangeFile", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - alterar - FALHOU.
        /// </summary>
        internal static string LOCALChangeFileError
        {
            get
            {
                return ResourceManager.GetString("LOCALChangeFileError", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - alterar - OK.
        /// </summary>
        internal static string LOCALChangeFileOK
        {
            get
            {
                return ResourceManager.GetString("LOCALChangeFileOK", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - alterar.
        /// </summary>
        internal static string LOCALChangeFolder
        {
            get
            {
                return ResourceManager.GetString("LOCALChangeFolder", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - alterar - FALHOU.
        /// </summary>
        internal static string LOCALChangeFolderError
        {
            get
            {
                return ResourceManager.GetString("LOCALChangeFolderError", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - alterar - OK.
        /// </summary>
        internal static string LOCALChangeFolderOK
        {
            get
            {
                return ResourceManager.GetString("LOCALChangeFolderOK", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - criar.
        /// </summary>
        internal static string LOCALCreateFile
        {
            get
            {
                return ResourceManager.GetString("LOCALCreateFile", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - criar - FALHOU.
        /// </summary>
        internal static string LOCALCreateFileError
        {
            get
            {
                return ResourceManager.GetString("LOCALCreateFileError", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - criar - OK.
        /// </summary>
        internal static string LOCALCreateFileOK
        {
            get
            {
                return ResourceManager.GetString("LOCALCreateFileOK", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - criar.
        /// </summary>
        internal static string LOCALCreateFolder
        {
            get
            {
                return ResourceManager.GetString("LOCALCreateFolder", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - criar - FALHOU.
        /// </summary>
        internal static string LOCALCreateFolderError
        {
            get
            {
                return ResourceManager.GetString("LOCALCreateFolderError", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - criar - OK.
        /// </summary>
        internal static string LOCALCreateFolderOK
        {
            get
            {
                return ResourceManager.GetString("LOCALCreateFolderOK", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - apagar.
        /// </summary>
        internal static string LOCALDeleteFile
        {
            get
            {
                return ResourceManager.GetString("LOCALDeleteFile", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - apagar - FALHOU.
        /// </summary>
        internal static string LOCALDeleteFileError
        {
            get
            {
                return ResourceManager.GetString("LOCALDeleteFileError", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - apagar - OK.
        /// </summary>
        internal static string LOCALDeleteFileOK
        {
            get
            {
                return ResourceManager.GetString("LOCALDeleteFileOK", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - apagar.
        /// </summary>
        internal static string LOCALDeleteFolder
        {
            get
            {
                return ResourceManager.GetString("LOCALDeleteFolder", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - apagar - FALHOU.
        /// </summary>
        internal static string LOCALDeleteFolderError
        {
            get
            {
                return ResourceManager.GetString("LOCALDeleteFolderError", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - apagar - OK.
        /// </summary>
        internal static string LOCALDeleteFolderOK
        {
            get
            {
                return ResourceManager.GetString("LOCALDeleteFolderOK", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a O item foi alterado localmente.
        /// </summary>
        internal static string LocalItemChanged
        {
            get
            {
                return ResourceManager.GetString("LocalItemChanged", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - mover arquivo.
        /// </summary>
        internal static string LOCALMoveFile
        {
            get
            {
                return ResourceManager.GetString("LOCALMoveFile", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - mover arquivo - FALHOU.
        /// </summary>
        internal static string LOCALMoveFileError
        {
            get
            {
                return ResourceManager.GetString("LOCALMoveFileError", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - mover arquivo - OK.
        /// </summary>
        internal static string LOCALMoveFileOK
        {
            get
            {
                return ResourceManager.GetString("LOCALMoveFileOK", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - mover pasta.
        /// </summary>
        internal static string LOCALMoveFolder
        {
            get
            {
                return ResourceManager.GetString("LOCALMoveFolder", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - mover pasta - FALHOU.
        /// </summary>
        internal static string LOCALMoveFolderError
        {
            get
            {
                return ResourceManager.GetString("LOCALMoveFolderError", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - mover pasta - OK.
        /// </summary>
        internal static string LOCALMoveFolderOK
        {
            get
            {
                return ResourceManager.GetString("LOCALMoveFolderOK", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - renomear.
        /// </summary>
        internal static string LOCALRenameFile
        {
            get
            {
                return ResourceManager.GetString("LOCALRenameFile", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - renomear - FALHOU.
        /// </summary>
        internal static string LOCALRenameFileError
        {
            get
            {
                return ResourceManager.GetString("LOCALRenameFileError", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - renomear - OK.
        /// </summary>
        internal static string LOCALRenameFileOK
        {
            get
            {
                return ResourceManager.GetString("LOCALRenameFileOK", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - renomear pasta.
        /// </summary>
        internal static string LOCALRenameFolder
        {
            get
            {
                return ResourceManager.GetString("LOCALRenameFolder", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - renomear pasta - FALHOU.
        /// </summary>
        internal static string LOCALRenameFolderError
        {
            get
            {
                return ResourceManager.GetString("LOCALRenameFolderError", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - renomear pasta - OK.
        /// </summary>
        internal static string LOCALRenameFolderOK
        {
            get
            {
                return ResourceManager.GetString("LOCALRenameFolderOK", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - renomear e mover arquivo.
        /// </summary>
        internal static string LOCALRenameMoveFile
        {
            get
            {
                return ResourceManager.GetString("LOCALRenameMoveFile", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - renomear e mover arquivo - FALHOU.
        /// </summary>
        internal static string LOCALRenameMoveFileError
        {
            get
            {
                return ResourceManager.GetString("LOCALRenameMoveFileError", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - renomear e mover arquivo - OK.
        /// </summary>
        internal static string LOCALRenameMoveFileOK
        {
            get
            {
                return ResourceManager.GetString("LOCALRenameMoveFileOK", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - renomear e mover pasta.
        /// </summary>
        internal static string LOCALRenameMoveFolder
        {
            get
            {
                return ResourceManager.GetString("LOCALRenameMoveFolder", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - renomear e mover pasta - FALHOU.
        /// </summary>
        internal static string LOCALRenameMoveFolderError
        {
            get
            {
                return ResourceManager.GetString("LOCALRenameMoveFolderError", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a LOCAL - renomear e mover pasta - OK.
        /// </summary>
        internal static string LOCALRenameMoveFolderOK
        {
            get
            {
                return ResourceManager.GetString("LOCALRenameMoveFolderOK", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Você não possui direitos para sincronizar este item.
        /// </summary>
        internal static string NoRights
        {
            get
            {
                return ResourceManager.GetString("NoRights", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - alterar.
        /// </summary>
        internal static string PROOMChangeFile
        {
            get
            {
                return ResourceManager.GetString("PROOMChangeFile", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - alterar - FALHOU.
        /// </summary>
        internal static string PROOMChangeFileError
        {
            get
            {
                return ResourceManager.GetString("PROOMChangeFileError", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - alterar - OK.
        /// </summary>
        internal static string PROOMChangeFileOK
        {
            get
            {
                return ResourceManager.GetString("PROOMChangeFileOK", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - alterar pasta.
        /// </summary>
        internal static string PROOMChangeFolder
        {
            get
            {
                return ResourceManager.GetString("PROOMChangeFolder", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - alterar pasta - FALHOU.
        /// </summary>
        internal static string PROOMChangeFolderError
        {
            get
            {
                return ResourceManager.GetString("PROOMChangeFolderError", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - alterar pasta - OK.
        /// </summary>
        internal static string PROOMChangeFolderOK
        {
            get
            {
                return ResourceManager.GetString("PROOMChangeFolderOK", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - criar.
        /// </summary>
        internal static string PROOMCreateFile
        {
            get
            {
                return ResourceManager.GetString("PROOMCreateFile", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - criar - FALHOU.
        /// </summary>
        internal static string PROOMCreateFileError
        {
            get
            {
                return ResourceManager.GetString("PROOMCreateFileError", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - criar - OK.
        /// </summary>
        internal static string PROOMCreateFileOK
        {
            get
            {
                return ResourceManager.GetString("PROOMCreateFileOK", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - criar pasta.
        /// </summary>
        internal static string PROOMCreateFolder
        {
            get
            {
                return ResourceManager.GetString("PROOMCreateFolder", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - criar pasta - FALHOU.
        /// </summary>
        internal static string PROOMCreateFolderError
        {
            get
            {
                return ResourceManager.GetString("PROOMCreateFolderError", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - criar pasta - OK.
        /// </summary>
        internal static string PROOMCreateFolderOK
        {
            get
            {
                return ResourceManager.GetString("PROOMCreateFolderOK", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - apagar.
        /// </summary>
        internal static string PROOMDeleteFile
        {
            get
            {
                return ResourceManager.GetString("PROOMDeleteFile", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - apagar - FALHOU.
        /// </summary>
        internal static string PROOMDeleteFileError
        {
            get
            {
                return ResourceManager.GetString("PROOMDeleteFileError", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - apagar - OK.
        /// </summary>
        internal static string PROOMDeleteFileOK
        {
            get
            {
                return ResourceManager.GetString("PROOMDeleteFileOK", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - apagar pasta.
        /// </summary>
        internal static string PROOMDeleteFolder
        {
            get
            {
                return ResourceManager.GetString("PROOMDeleteFolder", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - apagar pasta - FALHOU.
        /// </summary>
        internal static string PROOMDeleteFolderError
        {
            get
            {
                return ResourceManager.GetString("PROOMDeleteFolderError", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - apagar pasta - OK.
        /// </summary>
        internal static string PROOMDeleteFolderOK
        {
            get
            {
                return ResourceManager.GetString("PROOMDeleteFolderOK", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - mover arquivo.
        /// </summary>
        internal static string PROOMMoveFile
        {
            get
            {
                return ResourceManager.GetString("PROOMMoveFile", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - mover arquivo - FALHOU.
        /// </summary>
        internal static string PROOMMoveFileError
        {
            get
            {
                return ResourceManager.GetString("PROOMMoveFileError", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - mover arquivo - OK.
        /// </summary>
        internal static string PROOMMoveFileOK
        {
            get
            {
                return ResourceManager.GetString("PROOMMoveFileOK", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - mover pasta.
        /// </summary>
        internal static string PROOMMoveFolder
        {
            get
            {
                return ResourceManager.GetString("PROOMMoveFolder", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - mover pasta - FALHOU.
        /// </summary>
        internal static string PROOMMoveFolderError
        {
            get
            {
                return ResourceManager.GetString("PROOMMoveFolderError", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - mover pasta - OK.
        /// </summary>
        internal static string PROOMMoveFolderOK
        {
            get
            {
                return ResourceManager.GetString("PROOMMoveFolderOK", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - renomear.
        /// </summary>
        internal static string PROOMRenameFile
        {
            get
            {
                return ResourceManager.GetString("PROOMRenameFile", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - renomear - FALHOU.
        /// </summary>
        internal static string PROOMRenameFileError
        {
            get
            {
                return ResourceManager.GetString("PROOMRenameFileError", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - renomear - OK.
        /// </summary>
        internal static string PROOMRenameFileOK
        {
            get
            {
                return ResourceManager.GetString("PROOMRenameFileOK", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - renomear pasta.
        /// </summary>
        internal static string PROOMRenameFolder
        {
            get
            {
                return ResourceManager.GetString("PROOMRenameFolder", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - renomear pasta - FALHOU.
        /// </summary>
        internal static string PROOMRenameFolderError
        {
            get
            {
                return ResourceManager.GetString("PROOMRenameFolderError", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - renomear pasta - OK.
        /// </summary>
        internal static string PROOMRenameFolderOK
        {
            get
            {
                return ResourceManager.GetString("PROOMRenameFolderOK", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - renomear e mover arquivo.
        /// </summary>
        internal static string PROOMRenameMoveFile
        {
            get
            {
                return ResourceManager.GetString("PROOMRenameMoveFile", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - renomear e mover arquivo - FALHOU.
        /// </summary>
        internal static string PROOMRenameMoveFileError
        {
            get
            {
                return ResourceManager.GetString("PROOMRenameMoveFileError", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - renomear e mover arquivo - OK.
        /// </summary>
        internal static string PROOMRenameMoveFileOK
        {
            get
            {
                return ResourceManager.GetString("PROOMRenameMoveFileOK", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - renomear e mover pasta.
        /// </summary>
        internal static string PROOMRenameMoveFolder
        {
            get
            {
                return ResourceManager.GetString("PROOMRenameMoveFolder", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - renomear e mover pasta - FALHOU.
        /// </summary>
        internal static string PROOMRenameMoveFolderError
        {
            get
            {
                return ResourceManager.GetString("PROOMRenameMoveFolderError", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a PROOM - renomear e mover pasta - OK.
        /// </summary>
        internal static string PROOMRenameMoveFolderOK
        {
            get
            {
                return ResourceManager.GetString("PROOMRenameMoveFolderOK", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a O item foi alterado remotamente.
        /// </summary>
        internal static string RemoteItemChanged
        {
            get
            {
                return ResourceManager.GetString("RemoteItemChanged", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Início da sincronização.
        /// </summary>
        internal static string StartSynchronization
        {
            get
            {
                return ResourceManager.GetString("StartSynchronization", resourceCulture);
            }
        }

        /// <summary>
        ///   Pesquisa uma cadeia de caracteres localizada semelhante a Início.
        /// </summary>
        internal static string StartSynchronizationFile
        {
            get
            {
                return ResourceManager.GetString("StartSynchronizationFile", resourceCulture);
            }
        }
    }
}
