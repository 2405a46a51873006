// Runs ./start and plays the example page in Chromium.
const { test, before, after } = require('node:test');
const assert = require('node:assert');
const { spawn } = require('node:child_process');
const { chromium } = require('playwright-core');

const url = 'http://127.0.0.1:8080/Default.aspx';
let server, browser;

before(async () => {
    server = spawn('./start', { detached: true, stdio: ['ignore', 2, 2] });
    for (let i = 0; !(await fetch(url).then(r => r.ok, () => false)); i++) {
        assert.ok(i < 600 && server.exitCode === null, 'the page did not start');
        await new Promise(resolve => setTimeout(resolve, 1000));
    }
    browser = await chromium.launch({ executablePath: '/usr/bin/chromium', args: ['--no-sandbox', '--disable-gpu',
        '--disable-background-networking', '--disable-component-update', '--disable-sync'] });
});

after(async () => {
    await browser?.close();
    process.kill(-server.pid);
});

async function open(photo, query = '') {
    const page = await (await browser.newContext()).newPage();
    await page.goto(url + query);
    if (photo) {
        await page.setInputFiles('#Upload', __dirname + '/photo.jpg');
        await Promise.all([page.waitForNavigation(), page.click('#Start')]);
        await page.waitForFunction(() => [...document.images].every(i => i.complete && i.naturalWidth));
    }
    return page;
}

const ids = [];
for (let row = 0; row < 3; row++)
    for (let col = 0; col < 4; col++)
        ids.push(row + '_' + col);

test('with no photo the control says No Photo and its client class is disabled', async () => {
    const page = await open(false);
    assert.match(await page.textContent('form'), /No Photo/);
    assert.strictEqual(await page.evaluate(() => $find('Puzzle').get_enableControl()), false);
});

test('after an upload the small photo, a 3x4 grid of 100x75 cells and 12 pieces in the tray show', async () => {
    const page = await open(true);
    const small = await page.request.get(url + '?PuzzleGameAjax=Puzzle&Type=SmallPhoto');
    assert.deepStrictEqual([...(await small.body()).subarray(0, 2)], [0xff, 0xd8]);
    assert.deepStrictEqual(await page.$eval('img[src*=SmallPhoto]', i => [i.naturalWidth, i.naturalHeight]), [400, 225]);
    const cells = await page.evaluate(ids => ids.map(id => {
        const cell = document.getElementById('Puzzle_DropPuzzleGameAjaxElement_' + id);
        return cell.clientWidth + 'x' + cell.clientHeight;
    }), ids);
    assert.deepStrictEqual(cells, Array(12).fill('100x75'));
    assert.strictEqual(await page.locator('#Puzzle_DropPuzzleGameAjaxElement_Container img').count(), 12);
});

test('each piece is a 100x75 JPEG cut from its own row and column of the small photo, on a page with a query', async () => {
    const page = await open(true, '?lang=en');
    const pieces = await page.evaluate(ids => Promise.all(ids.map(async id => {
        const read = async (src, x, y) => {
            const bytes = new Uint8Array(await (await fetch(src)).arrayBuffer());
            const image = await createImageBitmap(new Blob([bytes]));
            const canvas = new OffscreenCanvas(image.width, image.height).getContext('2d');
            canvas.drawImage(image, 0, 0);
            return [bytes[0], bytes[1], image.width, image.height, ...canvas.getImageData(x, y, 1, 1).data.slice(0, 3)];
        };
        const src = document.getElementById('Puzzle_DragPuzzleGameAjaxElement_' + id).src;
        return [await read(src, 50, 37), await read(src.replace(/Type=.*/, 'Type=SmallPhoto'), id[2] * 100 + 50, id[0] * 75 + 37)];
    })), ids);
    for (const [piece, spot] of pieces) {
        assert.deepStrictEqual(piece.slice(0, 4), [0xff, 0xd8, 100, 75]);
        piece.slice(4).forEach((value, i) => assert.ok(Math.abs(value - spot[i + 4]) < 12, piece + ' ' + spot));
    }
});

test('a piece request with a non-numeric NRow answers with an error, not an image', async () => {
    const page = await open(true);
    const response = await page.request.get(url + '?PuzzleGameAjax=Puzzle&Type=PiecePhoto&NRow=x&NColumn=0&NRows=3&NColumns=4');
    assert.ok(response.status() >= 500);
    assert.doesNotMatch(response.headers()['content-type'], /image/);
});

test('pieces start in the tray, go back from a wrong cell and stay on their own', async () => {
    const page = await open(true);
    const box = id => page.locator('#Puzzle_' + id).boundingBox();
    const piece = id => box('DragPuzzleGameAjaxElement_' + id), cell = id => box('DropPuzzleGameAjaxElement_' + id);
    const drag = async (id, to) => {
        const from = await piece(id), target = await cell(to);
        await page.mouse.move(from.x + 5, from.y + 5);
        await page.mouse.down();
        await page.mouse.move(target.x + 50, target.y + 37, { steps: 5 });
        await page.mouse.up();
    };
    const tray = await box('DropPuzzleGameAjaxElement_Container');
    for (const { x, y, width, height } of await Promise.all(ids.map(piece)))
        assert.ok(x >= tray.x && y >= tray.y && x + width <= tray.x + tray.width && y + height <= tray.y + tray.height);
    // The last piece lies on top of the others, so a press on it always takes it.
    const start = await piece('2_3');
    await drag('2_3', '0_0');
    assert.deepStrictEqual(await piece('2_3'), start);
    for (const id of ids.slice().reverse())
        await drag(id, id);
    for (const id of ids) {
        const { x, y, width, height } = await cell(id);
        assert.deepStrictEqual(await piece(id), { x: x + 1, y: y + 1, width: width - 2, height: height - 2 });
    }
});
