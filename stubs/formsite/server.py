#!/usr/bin/env python3
"""Stand-in for the form web site that WebDataScrapper reads (not the real site).

It serves on 127.0.0.1, at the port given on the command line, the pages and
elements that the scraper reads, rendered from a data file (data.json beside
this file, or the one given as the second argument). The dates are counted
from today.

    python3 server.py PORT [DATA_FILE]

Point the program at it with BaseUrl = http://127.0.0.1:PORT/ in RatingsIV.exe.config.
"""
import datetime
import html
import json
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

DAYS = ['today', 'tomorrow']


def cells(tag, values):
    return '\n'.join('<%s>%s</%s>' % (tag, html.escape(str(v)), tag) for v in values)


def meeting_list(data, day):
    rows = []
    for m, meeting in enumerate(data[DAYS[day]]):
        link = "<a href=\"javascript:go('meeting.php?day=%d&m=%d')\">Form</a>" % (day, m)
        rows.append('<div>\n<span>%s</span>\n<span></span>\n<span>%s</span>\n<span></span>\n<span>%s</span>\n</div>'
                    % (html.escape(meeting['name']), link, html.escape(meeting['track'])))
    return ('<div id="wrapper">\n<div id="heading">Race Meetings</div>\n<div>\n<div>Meeting</div>\n%s\n</div>\n</div>'
            % '\n'.join(rows))


def meeting_page(data, day, m, date):
    races = data[DAYS[day]][m]['races']
    page = '<div id="headdate">%s</div>\n' % date.isoformat()
    if races:
        options = '\n'.join('<option value="tab/form/race.php?day=%d&m=%d&r=%d">%s</option>'
                            % (day, m, r, html.escape(race['name'])) for r, race in enumerate(races))
        page += '<div id="selector">\n<div></div>\n<div>\n<select>\n%s\n</select>\n</div>\n</div>' % options
    return page


def last_starts_table(starts, date):
    rows = ['<tr><th>Place</th></tr>']
    for place, field, margin, venue, days, distance, race_class, weight, barrier, time in starts:
        day = (date - datetime.timedelta(days=days)).strftime('%d.%m.%y')
        rows.append('<tr>%s</tr>' % cells('td', ['%d/%d' % (place, field), '%sL' % margin, venue, day, distance,
                                                  race_class, weight, '(%d)' % barrier, '', '', '', time, '', venue]))
    return '<table>\n%s\n</table>' % '\n'.join(rows)


def details_row(runner, date):
    starts = runner['starts']
    placed = runner['wins'] + runner['seconds'] + runner['thirds']
    record = '%d %d-%d-%d (%d%%w %d%%p)' % (starts, runner['wins'], runner['seconds'], runner['thirds'],
                                            100 * runner['wins'] // starts if starts else 0,
                                            100 * placed // starts if starts else 0)
    table = '<table>\n<tr>%s</tr>\n<tr></tr>\n<tr>%s</tr>\n<tr></tr>\n<tr>%s</tr>\n</table>' % (
        cells('td', ['Career', '', record, 'Track', '%d wins' % runner['track_wins'],
                     'Distance', '%d wins' % runner['distance_wins']]),
        cells('td', ['Prizemoney', '$%d' % runner['prizemoney']]),
        cells('td', ['Trainer', runner['trainer']]))
    # a first starter has no last-starts table
    starts_table = last_starts_table(runner['last_starts'], date) if runner['last_starts'] else ''
    return '<tr><td>%s\n%s</td></tr>' % (table, starts_table)


def race_page(data, day, m, r, date):
    race = data[DAYS[day]][m]['races'][r]
    info = cells('td', ['Distance: %d metres' % race['distance'], 'Class: %s' % race['class'],
                        'Prizemoney: $%d' % race['prizemoney']])
    rows = []
    for no, runner in enumerate(race['runners']):
        scratched = runner.get('scratched', False)
        rows.append('<tr class="%s">%s</tr>' % ('scratched' if scratched else 'runner', cells('td', [
            no + 1, runner['form'], runner['horse'], runner['barrier'], '', '', runner['jockey'], runner['weight']])))
        if not scratched:
            rows.append(details_row(runner, date))
    return ('<div id="topleft">\n<table></table>\n<table><tr>%s</tr></table>\n</div>\n'
            '<table id="report">\n<tr><th>No</th></tr>\n<tr></tr>\n%s\n</table>' % (info, '\n'.join(rows)))


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlparse(self.path)
        query = {k: int(v[0]) for k, v in parse_qs(url.query).items()}
        day = query.get('plusday', query.get('day', 0))
        date = datetime.date.today() + datetime.timedelta(days=day)
        try:
            if url.path == '/tab/form/index.php':
                body = meeting_list(self.server.data, day)
            elif url.path == '/tab/form/meeting.php':
                body = meeting_page(self.server.data, day, query['m'], date)
            elif url.path == '/tab/form/race.php':
                body = race_page(self.server.data, day, query['m'], query['r'], date)
            else:
                raise KeyError(url.path)
        except (KeyError, IndexError):
            self.send_error(404)
            return
        page = ('<html><body>\n%s\n</body></html>\n' % body).encode('utf-8')
        self.send_response(200)
        self.send_header('Content-Type', 'text/html; charset=utf-8')
        self.send_header('Content-Length', str(len(page)))
        self.end_headers()
        self.wfile.write(page)

    def log_message(self, format, *args):
        pass


def main():
    port = int(sys.argv[1])
    data_file = sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(os.path.abspath(__file__)), 'data.json')
    server = ThreadingHTTPServer(('127.0.0.1', port), Handler)
    with open(data_file) as f:
        server.data = json.load(f)
    print('form site stand-in on http://127.0.0.1:%d/' % port, flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
