-- Release 4.6.1: records the release once its updates have run.
UPDATE [dbo].[ConfigSettings] SET [Version] = '4.6.1';
