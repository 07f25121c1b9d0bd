/*
 * Hands out one shared SQLite connection to db.db3 in local storage; it is opened on the first
 * read of Connection and reused afterwards, and the lock makes concurrent first readers get the
 * same instance.
 */
using System;
using System.IO;
using SQLite;
using MileZa.Models;

namespace MileZa
{
    public partial class Database
    {
        /// <summary>
        /// Null until the first successful Connection read, and read or written only while holding
        /// trava.
        /// </summary>
        static SQLiteConnection db;
        static readonly object trava = new object();

        /// <summary>
        /// The app's data folder: the platform's local storage.
        /// </summary>
        internal static string Pasta => PCLStorage.FileSystem.Current.LocalStorage.Path;

        /// <summary>
        /// The single connection to db.db3 in the data folder, opened on first use with a table for
        /// every model.
        /// </summary>
        public static SQLiteConnection Connection
        {
            get
            {
                lock (trava)
                {
                    if (db == null)
                    {
                        // Kept in a local until every table exists, so if a CreateTable call
                        // throws, db stays null and the next read tries again.
                        var conexao = new SQLiteConnection(Path.Combine(Pasta, "db.db3"));
                        // CreateTable keeps an existing table and its rows, so reopening a
                        // database from an earlier launch does not lose data.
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
