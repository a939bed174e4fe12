/*
 * Arranges the main form's five group panels into a grid that responds to the window shape, defers
 * rebuilding of the series value inputs, and builds the header strip with logos, title, version
 * line and a grid of menu buttons. ApplyResponsiveLayout picks a two-column, three-row grid for
 * tall or narrow windows and a three-column, two-row grid otherwise. It moves controls only when
 * that choice changes, and on every completed pass it rebuilds the row heights and the scroll
 * height. After a mode change or forced call it rebuilds the series inputs at once during the
 * first display, or through QueueSeriesValueRebuild, which merges bursts of requests with a 90 ms
 * timer. BuildHeader fills the button fields and wires menu entries to handlers of the form, while
 * LoadHeaderImage returns null on any failure so a missing logo never stops the header from being
 * built.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
namespace SchiesssportManagerW
{
    public partial class MainForm:Form
    {
        /// <summary>
        /// Places the group panels and sizes the rows for the current client size; force re-places
        /// the controls even when the portrait or narrow decision has not changed.
        /// </summary>
        void ApplyResponsiveLayout(bool force)
        {
            // Before the window handle exists, or while the form is being torn down, there is no
            // usable client size, so nothing is done.
            if(!IsHandleCreated||IsDisposed||Disposing)return;
            // applyingResponsiveLayout is true only while a pass runs, so a call that arrives
            // during the suspend and resume below returns at once instead of clearing the grid
            // again.
            if(mainLayout==null||competitionGroupControl==null||applyingResponsiveLayout)return;
            // A taller-than-wide window counts as portrait, and any width under 1500 counts as
            // narrow; for example 1920x1080 gives the wide layout, while 1400x900 and 1200x1600
            // both give the portrait or narrow layout.
            bool portraitOrNarrow=ClientSize.Height>ClientSize.Width||ClientSize.Width<1500;
            // Estimated height left for the panels after the header; for example a client height
            // of 1080 gives 876, while 800 would give 596 and is raised to the floor of 690.
            int viewportHeight=Math.Max(690,ClientSize.Height-204);
            // Controls are re-placed on a forced call, on the first pass, on a mode switch, or
            // when the grid does not hold exactly the five group panels.
            bool changedMode=force||!lastResponsivePortraitOrNarrow.HasValue||lastResponsivePortraitOrNarrow.Value!=portraitOrNarrow||mainLayout.Controls.Count!=5;
            applyingResponsiveLayout=true;
            W400ThemeManager.SuspendDrawing(mainLayout);mainLayout.SuspendLayout();
            try
            {
                // A mode change empties the grid completely; otherwise only the row heights are
                // rebuilt, and the controls keep their cells and spans.
                if(changedMode){mainLayout.Controls.Clear();mainLayout.ColumnStyles.Clear();mainLayout.RowStyles.Clear();}
                else mainLayout.RowStyles.Clear();
                if(portraitOrNarrow)
                {
                    // Top row is 31 % of the viewport height, clamped to 438..558; for example 876
                    // * 0.31 = 271, which is raised to 438.
                    int firstGirder=Math.Max(438,Math.Min(558,(int)(viewportHeight*0.31)));
                    // The top row must also fit the discipline panel at its minimum height plus
                    // its vertical margins, even above the 558 cap.
                    firstGirder=Math.Max(firstGirder,disciplineGroupControl.MinimumSize.Height+disciplineGroupControl.Margin.Vertical);
                    // Middle row for the entry panel is 46 % of the viewport height, clamped to
                    // 580..700; for example 876 * 0.46 = 402, which is raised to 580.
                    int entryGirder=Math.Max(580,Math.Min(700,(int)(viewportHeight*0.46)));
                    if(changedMode){
                        mainLayout.ColumnCount=2;mainLayout.RowCount=3;
                        mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,50));
                        mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,50));
                    }
                    // The third row takes whatever the viewport has left, but never less than 320;
                    // with a viewport 900 high and no padding, 900 - 438 - 580 is negative, so the
                    // row is 320 and the 1338 total overflows into scrolling.
                    mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute,firstGirder));mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute,entryGirder));mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute,Math.Max(320,mainViewport.ClientSize.Height-firstGirder-entryGirder-mainLayout.Padding.Vertical)));
                    if(changedMode){
                        // Competition and discipline share the top row; entry spans both columns
                        // of the middle row.
                        mainLayout.Controls.Add(competitionGroupControl,0,0);mainLayout.Controls.Add(disciplineGroupControl,1,0);
                        mainLayout.Controls.Add(entryGroupControl,0,1);mainLayout.SetColumnSpan(entryGroupControl,2);
                        // Spans of 1 are set explicitly because the wide layout gives the
                        // participant panel a span of 2, and the span stays on the control after
                        // it is removed from the grid.
                        mainLayout.Controls.Add(participantGroupControl,0,2);mainLayout.SetColumnSpan(participantGroupControl,1);
                        mainLayout.Controls.Add(rankingGroupControl,1,2);mainLayout.SetColumnSpan(rankingGroupControl,1);
                    }
                }
                else
                {
                    // Top row in the wide layout is 68 % of the viewport height, clamped to
                    // 590..704; for example 876 * 0.68 = 595.
                    int firstGirder=Math.Max(590,Math.Min(704,(int)(viewportHeight*0.68)));
                    firstGirder=Math.Max(firstGirder,disciplineGroupControl.MinimumSize.Height+disciplineGroupControl.Margin.Vertical);
                    if(changedMode){
                        // Column shares are 30, 36 and 34 percent, which add up to 100.
                        mainLayout.ColumnCount=3;mainLayout.RowCount=2;
                        mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,30));
                        mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,36));
                        mainLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,34));
                    }
                    // The bottom row gets the rest of the viewport client height, with 320 as its
                    // floor.
                    mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute,firstGirder));mainLayout.RowStyles.Add(new RowStyle(SizeType.Absolute,Math.Max(320,mainViewport.ClientSize.Height-firstGirder-mainLayout.Padding.Vertical)));
                    if(changedMode){
                        // Competition, discipline and entry fill the top row, each in one column;
                        // spans are reset because the portrait layout may have left entry spanning
                        // two columns.
                        mainLayout.Controls.Add(competitionGroupControl,0,0);mainLayout.SetColumnSpan(competitionGroupControl,1);
                        mainLayout.Controls.Add(disciplineGroupControl,1,0);mainLayout.SetColumnSpan(disciplineGroupControl,1);
                        mainLayout.Controls.Add(entryGroupControl,2,0);mainLayout.SetColumnSpan(entryGroupControl,1);
                        // The participant panel spans the first two columns of the bottom row, and
                        // the ranking panel takes the third.
                        mainLayout.Controls.Add(participantGroupControl,0,1);mainLayout.SetColumnSpan(participantGroupControl,2);
                        mainLayout.Controls.Add(rankingGroupControl,2,1);mainLayout.SetColumnSpan(rankingGroupControl,1);
                    }
                }
                // In scroll mode RowStyles may be taller than the panel's current layout height. Set the
                // rendered height explicitly.
                mainLayout.Height=(int)Math.Ceiling(mainLayout.RowStyles.Cast<RowStyle>().Sum(row=>row.Height))+mainLayout.Padding.Vertical;
                // Vertical scrolling reaches the last row because the scroll minimum matches the
                // full grid height; a width of 0 sets no horizontal minimum.
                mainViewport.AutoScrollMinSize=new Size(0,mainLayout.Height);
                // Remembered so the next call can tell whether the portrait or narrow decision
                // changed.
                lastResponsivePortraitOrNarrow=portraitOrNarrow;
            }
            finally{mainLayout.ResumeLayout(false);mainLayout.PerformLayout();W400ThemeManager.ResumeDrawing(mainLayout,initialDisplayPrepared&&!preparingInitialDisplay);applyingResponsiveLayout=false;}
            // Series inputs are rebuilt only when the panels were re-placed or the call was
            // forced; a height-only change leaves them alone.
            if(changedMode||force)
            {
                // While the first display is not yet ready, the rebuild runs synchronously;
                // afterwards it is debounced through the timer.
                if(preparingInitialDisplay||!initialDisplayPrepared)RebuildSeriesValueInputs();
                else QueueSeriesValueRebuild();
            }
        }
        /// <summary>
        /// Requests a rebuild of the series value inputs, either immediately or 90 ms after the
        /// last request, so repeated resize passes cause one rebuild.
        /// </summary>
        void QueueSeriesValueRebuild()
        {
            // Nothing is rebuilt until both the series panel and the series count control exist.
            if(pnlSeriesValues==null||numSeriesCount==null)return;
            // Before the first display is ready, or before a handle exists, the rebuild runs at
            // once instead of waiting for a timer tick.
            if(preparingInitialDisplay||!initialDisplayPrepared||!IsHandleCreated){RebuildSeriesValueInputs();return;}
            // The timer is created once and reused, so its Tick handler is attached only one time.
            if(seriesRebuildTimer==null)
            {
                seriesRebuildTimer=new Timer();
                seriesRebuildTimer.Interval=90;
                seriesRebuildTimer.Tick+=delegate{
                    // Stopping inside the handler makes each start a one-shot.
                    seriesRebuildTimer.Stop();
                    // The form may have been disposed between queuing and the tick, so the rebuild
                    // is skipped then.
                    if(!IsDisposed&&!Disposing)RebuildSeriesValueInputs();
                };
            }
            // Stop followed by Start restarts the 90 ms interval, so calls at 0, 50 and 100 ms
            // lead to a single rebuild at about 190 ms.
            seriesRebuildTimer.Stop();seriesRebuildTimer.Start();
        }
        /// <summary>
        /// Builds and returns the header panel and assigns the header button fields, so those
        /// fields are set only after this has run.
        /// </summary>
        Control BuildHeader()
        {
            // The right logo is loaded first because its presence sets the width of the third
            // column: 118 when found, 0 when missing.
            Image rightLogo=LoadHeaderImage(RightLogoFile,false);
            // The header never gets shorter than 144 pixels.
            var h=new TableLayoutPanel{Dock=DockStyle.Fill,ColumnCount=3,RowCount=1,Padding=new Padding(12,4,12,4),MinimumSize=new Size(0,144),BackColor=Color.FromArgb(8,10,14)};
            h.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,118));
            h.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,100));
            h.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,rightLogo==null?0:118));
            var left=new PictureBox{Dock=DockStyle.Fill,SizeMode=PictureBoxSizeMode.Zoom,Margin=new Padding(2,3,12,3),BackColor=Color.Transparent,Image=LoadHeaderImage(LeftLogoFile,true)};
            left.AccessibleName="W-00.10 Vereinslogo links";
            // The tooltip joins the fixed host club text with the software club ID on a second
            // line.
            W500Localization.SetToolTip(fieldToolTip,left,"W-00.10 - Vereinslogo links\r\n"+W1703EditionConfig.FixedHostClub+" – Software-Vereins-ID "+SoftwareClubId);
            h.Controls.Add(left,0,0);
            if(rightLogo!=null){
                var right=new PictureBox{Dock=DockStyle.Fill,SizeMode=PictureBoxSizeMode.Zoom,Margin=new Padding(6,8,2,8),BackColor=Color.Transparent,BorderStyle=BorderStyle.None,Image=rightLogo};
                right.AccessibleName="W-00.50 Verbandslogo rechts";
                W500Localization.SetToolTip(fieldToolTip,right,"W-00.50 - Verbandslogo rechts\r\n"+RightLogoTooltip);
                h.Controls.Add(right,2,0);
            }
            var center=new TableLayoutPanel{Dock=DockStyle.Fill,ColumnCount=1,RowCount=2,BackColor=Color.Transparent,Margin=new Padding(0)};
            center.RowStyles.Add(new RowStyle(SizeType.Absolute,34));
            center.RowStyles.Add(new RowStyle(SizeType.Percent,100));
            var title=new TableLayoutPanel{Dock=DockStyle.Fill,ColumnCount=2,RowCount=1,Margin=new Padding(0),Padding=new Padding(0),BackColor=Color.Transparent};
            title.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            title.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,100));
            // The title sizes to its text in the auto-size column, and the version label takes the
            // remaining width, ending in an ellipsis if it is too long.
            var t=new Label{Dock=DockStyle.Fill,AutoSize=true,TextAlign=ContentAlignment.MiddleLeft,Font=new Font("Segoe UI",14.5f,FontStyle.Bold),ForeColor=Color.White,Text="W-00  Schießsport-Manager - Wettkampf",AccessibleName="W-00 Kopfbereich und Hauptmenü",AutoEllipsis=false,UseMnemonic=false,Margin=new Padding(0,0,8,0)};
            // En dashes in the version text are replaced with plain hyphens.
            var versionInfo=new Label{Dock=DockStyle.Fill,TextAlign=ContentAlignment.MiddleLeft,ForeColor=Color.FromArgb(203,213,225),Font=new Font("Segoe UI",6.75f,FontStyle.Regular),AutoEllipsis=true,UseMnemonic=false,
                Text="- "+VersionText.Replace("–","-")+" - "+EditionText};
            title.Controls.Add(t,0,0);title.Controls.Add(versionInfo,1,0);center.Controls.Add(title,0,0);
            var mainMenuLayout=new TableLayoutPanel{Dock=DockStyle.Fill,ColumnCount=2,RowCount=3,Margin=new Padding(0),Padding=new Padding(0),BackColor=Color.Transparent};
            mainMenuLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,142));mainMenuLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,100));
            // The back button and the two section headings share three equal rows.
            for(int row=0;row<3;row++)mainMenuLayout.RowStyles.Add(new RowStyle(SizeType.Percent,100F/3F));
            // The menu grid is fixed at 4 columns by 3 rows, 12 cells in all; with a fixed grow
            // style, adding a control beyond that capacity throws instead of adding a row.
            var menu=new TableLayoutPanel();menu.Dock=DockStyle.Fill;menu.ColumnCount=4;menu.RowCount=3;menu.GrowStyle=TableLayoutPanelGrowStyle.FixedSize;menu.AutoScroll=false;menu.Padding=new Padding(0);menu.BackColor=Color.Transparent;
            menu.Name="WMainHeaderMenu";menu.Tag="NoHorizontalScroll";menu.Margin=new Padding(4,0,0,0);
            for(int i=0;i<4;i++)menu.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,25));
            for(int rowIndex=0;rowIndex<3;rowIndex++)menu.RowStyles.Add(new RowStyle(SizeType.Percent,100F/3F));
            // Of these buttons, only btnNew and btnSave are placed in the menu grid; the others
            // are kept in fields and passed to RegisterEdit at the end.
            btnNew=MakeHeaderButton("1.1.1 Neuer Wettkampf",(sender,e)=>NewCompetition(),false);
            btnSave=MakeHeaderButton("1.1.2 Wettkampfdaten speichern",(sender,e)=>SaveCurrentCompetition(),true);
            btnParameters=MakeHeaderButton("9.2 Darstellung und Einstellungen",(sender,e)=>ShowStandSettings(),false);
            btnRestore=MakeHeaderButton("6.4 Sicherung prüfen und einlesen",(sender,e)=>RestoreData(),false);
            btnExcelTemplate=MakeHeaderButton("2.3 Excel-Meldevorlage erstellen",(sender,e)=>CreateExcelRegistrationTemplate(),false);
            btnExcelImport=MakeHeaderButton("2.4 Excel-Meldung importieren",(sender,e)=>ImportExcelRegistration(),false);
            btnCustomDisciplines=MakeHeaderButton("4.3 Freie Disziplinen",(sender,e)=>ShowCustomDisciplines(),false);
            // The certificate button exists only when CertificateCreatorEnabled is set; otherwise
            // the field is null, and the certificate menu entry below is not created.
            btnCertificateCreator=CertificateCreatorEnabled?MakeHeaderButton("10.0 Urkunden erstellen",(sender,e)=>ShowCertificateCreator(),false):null;
            var mnuInput=new ContextMenuStrip();
            mnuInput.Items.Add("2.1 Mitglieder und gemeldete Starts",null,delegate{ShowMembersAndStarts();});
            mnuInput.Items.Add("2.2 Digitaler W-zu-W-Starterlistenaustausch",null,delegate{ShowW1800StarterExchange();});
            mnuInput.Items.Add("2.3 Excel-Meldevorlage erstellen",null,delegate{CreateExcelRegistrationTemplate();});
            mnuInput.Items.Add("2.4 Excel-Meldung importieren",null,delegate{ImportExcelRegistration();});
            var mnuWettkampf=new ContextMenuStrip();
            mnuWettkampf.Items.Add("3.1 Ergebniserfassung - W-03",null,delegate{ShowW1805EntrySection();});
            mnuWettkampf.Items.Add("3.2 Teilnehmer und Ergebnisse kontrollieren - W-04",null,delegate{ShowW1805ControlSection();});
            mnuWettkampf.Items.Add("3.3 Vorläufige Rangliste - W-05",null,delegate{ShowW1805RankingSection();});
            mnuWettkampf.Items.Add(new ToolStripSeparator());
            mnuWettkampf.Items.Add("3.4 Leistungszentrum und Mitgliedervergleich",null,delegate{ShowW1800PerformanceCenter();});
            var mnuStammdaten=new ContextMenuStrip();
            mnuStammdaten.Items.Add("4.1 Verbände, Organisationen und Mitgliedschaften",null,delegate{ShowW3MasterData();});
            mnuStammdaten.Items.Add("4.2 Verbands- und Disziplinkatalog anzeigen",null,delegate{ShowW1805CatalogBrowser();});
            // The free-disciplines entry is registered under a navigation key as well as added to
            // the menu.
            W1101UiSettings.RegisterNavigation(mnuStammdaten.Items.Add("4.3 Freie Disziplinen",null,delegate{ShowCustomDisciplines();}),"free-disciplines");
            mnuStammdaten.Items.Add("4.4 Katalogergänzung importieren und prüfen",null,delegate{ImportW1800CatalogContribution();});
            mnuStammdaten.Items.Add("4.5 Katalogdaten prüfen",null,delegate{ShowW1805CatalogAudit();});
            mnuStammdaten.Items.Add("4.6 Freie Disziplinen austauschen",null,delegate{ShowW6400DisciplineExchange();});
            mnuStammdaten.Items.Add("4.7 "+W2103CatalogText.T("Import"),null,delegate{ImportW2103SharedCatalog();});
            mnuStammdaten.Items.Add("4.8 "+W2103CatalogText.T("Export"),null,delegate{ExportW2103SharedCatalog();});
            var mnuMobile=new ContextMenuStrip();
            mnuMobile.Items.Add("5.6 "+W2520LanText.T("Title"),null,delegate{ShowW2520Lan();});
            mnuMobile.Items.Add("5.1 M-Daten importieren (.smx)",null,delegate{ImportMobileSmx(null,null,null);});
            mnuMobile.Items.Add("5.2 Importierte M-Daten anzeigen",null,delegate{ShowImportedMobileData();});
            mnuMobile.Items.Add("5.3 Daten als CSV exportieren",null,delegate{ExportCsv();});
            mnuMobile.Items.Add("5.5 "+W2510FormatsText.T("Title"),null,delegate{ShowW2510Formats();});
            mnuMobile.Items.Add(W1101Text.T("PersonalExchange"),null,delegate{ShowW2103ReturnExchange(false);});
            var mnuAbschluss=new ContextMenuStrip();
            mnuAbschluss.Items.Add("6.1 Wettkampf vor Abschluss prüfen",null,delegate{ShowW1805ClosureAudit();});
            mnuAbschluss.Items.Add("6.2 Wettkampf abschließen",null,delegate{CompleteCompetition();});
            mnuAbschluss.Items.Add(new ToolStripSeparator());
            mnuAbschluss.Items.Add("6.3 Sicherung erstellen",null,delegate{BackupData();});
            mnuAbschluss.Items.Add("6.4 Sicherung prüfen und einlesen",null,delegate{RestoreData();});
            var mnuVerwaltung=new ContextMenuStrip();
            mnuVerwaltung.Items.Add("2.2.1 Darstellung, Sprache und Bedienung",null,delegate{ShowW2530Appearance();});
            mnuVerwaltung.Items.Add("2.2.2 Daten, Sicherung und Austausch",null,delegate{ShowW2530Data();});
            mnuVerwaltung.Items.Add("2.2.3 Vereine, Logos und Kommunikation",null,delegate{ShowW2530Clubs();});
            mnuVerwaltung.Items.Add("2.2.4 System, Lizenz und Wartung",null,delegate{ShowW2530System();});
            // Theming is applied here to six menus; the evaluation menu is themed separately just
            // after it is filled.
            W400ThemeManager.ApplyMenu(mnuInput);W400ThemeManager.ApplyMenu(mnuWettkampf);W400ThemeManager.ApplyMenu(mnuStammdaten);W400ThemeManager.ApplyMenu(mnuMobile);W400ThemeManager.ApplyMenu(mnuAbschluss);W400ThemeManager.ApplyMenu(mnuVerwaltung);
            var mnuAuswertung=new ContextMenuStrip();
            mnuAuswertung.Items.Add("7.1 Rangliste drucken oder als PDF ausgeben",null,delegate{PrintRanking();});
            mnuAuswertung.Items.Add("7.2 Daten als CSV exportieren",null,delegate{ExportCsv();});
            mnuAuswertung.Items.Add("7.3 "+W2510FormatsText.T("Title"),null,delegate{ShowW2510Formats();});
            W400ThemeManager.ApplyMenu(mnuAuswertung);
            if(btnCertificateCreator!=null){
                // The menu entry clicks the button, so both run the same handler, and Opening
                // copies the button's enabled state onto the entry each time the menu opens.
                var certificateMenuItem=mnuAuswertung.Items.Add("10.0 Urkunden erstellen",null,delegate{btnCertificateCreator.PerformClick();});
                W1101UiSettings.RegisterNavigation(certificateMenuItem,"certificates");
                mnuAuswertung.Opening+=delegate{certificateMenuItem.Enabled=btnCertificateCreator.Enabled;};
            }
            var mnuHilfe=new ContextMenuStrip();
            mnuHilfe.Items.Add("Wappen-Info",null,delegate{W2530CrestInfo.Show(this);});
            mnuHilfe.Items.Add("W-11-00-00 Hilfe und Dokumentation",null,delegate{ShowHelpCenter();});
            mnuHilfe.Items.Add(new ToolStripSeparator());
            mnuHilfe.Items.Add("11.6 Feldkennungen und Feldhilfe",null,delegate{ShowFieldHelpOverview();});
            mnuHilfe.Items.Add("11.7 "+W2510History.MenuText,null,delegate{ShowProgramHistory();});
            mnuHilfe.Items.Add("11.8 Nach Updates suchen",null,delegate{CheckForUpdates();});
            mnuHilfe.Items.Add("11.9 Qualitätsprüfung und Prüfbericht",null,delegate{ShowQualityAudit();});
            mnuHilfe.Items.Add(new ToolStripSeparator());
            mnuHilfe.Items.Add("11.10 Info und Programmstand",null,delegate{ShowDevelopmentInfo();});
            mnuHilfe.Items.Add("11.11 In eigener Sache",null,delegate{W5222StartupSecurity.ShowOwnMatter(this);});
            mnuHilfe.Items.Add("11.12 Rechtliches und Copyright",null,delegate{ShowW1703LegalNotice();});
            mnuHilfe.Items.Add("11.13 Laufzeit und Freischaltung",null,delegate{ShowW1703LicenseDialog();});
            W400ThemeManager.ApplyMenu(mnuHilfe);
            // The back button sits above the two headings in the narrow first column of the menu
            // area.
            var btnBack=MakeHeaderButton("← Zurück",(sender,e)=>NavigateBackToDashboard(),false);
            btnBack.Name="WMainHeaderBack";
            btnBack.AccessibleName="Zurück zum vorherigen Menü";
            btnBack.AutoSize=false;
            btnBack.MinimumSize=Size.Empty;
            btnBack.Dock=DockStyle.Fill;
            btnBack.Margin=new Padding(0,1,4,1);
            mainMenuLayout.Controls.Add(btnBack,0,0);
            var mnuInputBtn=MakeHeaderMenuButton("1.3 Mitglieder, Starts und Meldungen",mnuInput);
            var mnuWettkampfBtn=MakeHeaderMenuButton("1.2 Ergebnisse und Auswertungen",mnuWettkampf);
            var mnuMobileBtn=MakeHeaderMenuButton("1.4 M-Daten, Import und Export",mnuMobile);
            var mnuAuswertungBtn=MakeHeaderMenuButton("1.5 Druck, PDF, CSV und Urkunden",mnuAuswertung);
            var mnuAbschlussBtn=MakeHeaderMenuButton("1.7 Wettkampf abschließen und sichern",mnuAbschluss);
            var btnInvitationCenter=MakeHeaderButton("1.8 Einladungen und Vereinskommunikation",(sender,e)=>ShowW2007InvitationCenter(),false);
            var mnuStammdatenBtn=MakeHeaderMenuButton("2.1 Katalogzentrum",mnuStammdaten);
            var mnuVerwaltungBtn=MakeHeaderMenuButton("2.2 Einstellungen und Verwaltung",mnuVerwaltung);
            var mnuHilfeBtn=MakeHeaderMenuButton("2.3 Hilfe und Dokumentation",mnuHilfe);
            W1101UiSettings.RegisterNavigation(mnuMobileBtn,"mobile");
            W1101UiSettings.RegisterNavigation(btnInvitationCenter,"invitations");
            W1101UiSettings.RegisterNavigation(mnuStammdatenBtn,"catalog");
            // List order sets the grid position: index i goes to column i % 4, row i / 4, so the
            // invitation button (index 7) lands at column 3, row 1, and the help button (index 10)
            // at column 2, row 2.
            var buttons=new List<Button>{btnNew,btnSave,mnuWettkampfBtn,mnuInputBtn,mnuMobileBtn,mnuAuswertungBtn,mnuAbschlussBtn,btnInvitationCenter,mnuStammdatenBtn,mnuVerwaltungBtn,mnuHilfeBtn};
            // The Tag markers are read elsewhere; the heading text passes through
            // W2530Navigation.T.
            var competitionHeading=new Label{Text=W2530Navigation.T("1 Arbeiten"),Dock=DockStyle.Fill,TextAlign=ContentAlignment.MiddleLeft,ForeColor=Color.White,Font=new Font("Segoe UI",8F,FontStyle.Bold),Tag="NO_LOCALIZE;NO_NUMBER"};
            var administrationHeading=new Label{Text=W2530Navigation.T("2 Grunddaten, Einstellungen und Verwaltung"),Dock=DockStyle.Fill,TextAlign=ContentAlignment.MiddleLeft,ForeColor=Color.White,Font=new Font("Segoe UI",7F,FontStyle.Bold),Tag="NO_LOCALIZE;NO_NUMBER"};
            mainMenuLayout.Controls.Add(competitionHeading,0,1);mainMenuLayout.Controls.Add(administrationHeading,0,2);
            // A null entry is skipped but still uses up its index, so its cell stays empty; the
            // help button spans the last two columns, which exactly fills all 12 cells.
            for(int i=0;i<buttons.Count;i++){Button button=buttons[i];if(button==null)continue;button.AutoSize=false;button.MinimumSize=Size.Empty;button.Dock=DockStyle.Fill;button.Margin=new Padding(3,1,3,1);menu.Controls.Add(button,i%4,i/4);if(button==mnuHilfeBtn)menu.SetColumnSpan(button,2);}
            // The button grid spans all three rows to the right of the back button and the
            // headings.
            mainMenuLayout.Controls.Add(menu,1,0);mainMenuLayout.SetRowSpan(menu,3);center.Controls.Add(mainMenuLayout,0,1);
            // The array includes btnCertificateCreator, which is null when certificates are
            // disabled.
            h.Controls.Add(center,1,0);RegisterEdit(new Control[]{btnNew,btnSave,btnParameters,btnRestore,btnExcelTemplate,btnExcelImport,btnCustomDisciplines,btnCertificateCreator});return h;
        }
        /// <summary>
        /// Leaves the form for the dashboard only after the participant draft check passes, setting
        /// the flag before closing so closing logic can tell this request apart from other closes.
        /// </summary>
        void NavigateBackToDashboard()
        {
            if(!W1805ConfirmParticipantDraft("zum vorherigen Menü zurückkehren"))return;
            dashboardBackNavigationRequested=true;
            Close();
        }
        /// <summary>
        /// Returns a logo image for the left or right slot, or null if it cannot be resolved or
        /// loaded.
        /// </summary>
        Image LoadHeaderImage(string fileName,bool leftLogo)
        {
            // Any exception while resolving or loading yields null, so the header is still built;
            // for the right logo, this also collapses its column to 0.
            try
            {
                // Each slot resolves its file with its own resolver under the data subfolder.
                string path=leftLogo?W1102LeftLogo.Resolve(DataSubfolder,fileName):W1703RightLogo.Resolve(DataSubfolder,fileName);
                // The loaded source is disposed when the block ends, so the method returns a new
                // image rather than the source itself.
                using(Image source=W1703LogoImages.LoadForSlot(leftLogo,path))
                {
                    if(source==null)return null;
                    // The right logo is passed through PrepareLogo with 1600 by 1600 as the size
                    // arguments.
                    if(!leftLogo)return W1810LogoTransparency.PrepareLogo(source,1600,1600);
                    // The left logo is copied into a new Bitmap, which stays valid after the
                    // source is disposed.
                    return new Bitmap(source);
                }
            }
            catch{return null;}
        }
    }
}
