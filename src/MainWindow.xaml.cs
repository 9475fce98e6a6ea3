//MainWindow.xaml.cs
