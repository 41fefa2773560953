-- Release 4.2: records the release once its updates have run.
UPDATE [dbo].[ConfigSettings] SET [Version] = '4.2';
