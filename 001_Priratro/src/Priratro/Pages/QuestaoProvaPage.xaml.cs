/*
 * Builds a page and passes the given exam question list to its view model.
 */
using Microsoft.Maui.Controls;
using Priratro.Models;
using System.Collections.Generic;
using Priratro.ViewModels;

namespace Priratro.Pages;

public partial class QuestaoProvaPage : ContentPage
{
    public QuestaoProvaPage(List<QuestaoProva> questoes)
    {
        // The cast below needs BindingContext to be a QuestaoProvaPageViewModel by now; otherwise
        // it yields null and setting Questoes throws.
        InitializeComponent();
        (BindingContext as QuestaoProvaPageViewModel).Questoes = questoes;
	}
}
