/*
 * Adds an image count to Tag for display in tag views.
 */
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.Input;
using Rando.Models;
using Rando.Services;

namespace Rando.Views
{
    public class TagViewModel : Tag
    {
        public int ImageCount { get; set; }
    }
}
