using System;
using System.IO;
using SQLite;
using MileZa.Models;

namespace MileZa
{
    public partial class Database
    {
        static SQLiteConnection db;
        static readonly object trava = new object();

        /// <summary>
        /// Pasta de dados do aplicativo: APP_DADOS ou, sem ela, &lt;LocalApplicationData&gt;/telefone.
        /// </summary>
        internal static string Pasta
        {
            get
            {
                string pasta = Environment.GetEnvironmentVariable("APP_DADOS");
                if (string.IsNullOrEmpty(pasta))
                    pasta = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "telefone");
                Directory.CreateDirectory(pasta);
                return pasta;
            }
        }

        /// <summary>
        /// A conexão única com db.db3 na pasta de dados, aberta no primeiro uso com as tabelas de
        /// todos os modelos.
        /// </summary>
        public static SQLiteConnection Connection
        {
            get
            {
                lock (trava)
                {
                    if (db == null)
                    {
                        var conexao = new SQLiteConnection(Path.Combine(Pasta, "db.db3"));
                        conexao.CreateTable<Usuario>();
                        conexao.CreateTable<Aluno>();
                        conexao.CreateTable<Avaliacao>();
                        conexao.CreateTable<Parametro>();
                        conexao.CreateTable<Agenda>();
                        conexao.CreateTable<Evento>();
                        conexao.CreateTable<Circular>();
                        conexao.CreateTable<CircularAluno>();
                        conexao.CreateTable<Nota>();
                        conexao.CreateTable<Models.Frequencia>();
                        conexao.CreateTable<Material>();
                        conexao.CreateTable<Models.Video>();
                        conexao.CreateTable<Prova>();
                        conexao.CreateTable<Notificacao>();
                        db = conexao;
                    }
                    return db;
                }
            }
        }
    }
}
